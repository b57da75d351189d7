// Stands in for garvenex.dll's zip file system (ZipFileSystem): a read-only file system over a zip archive, root
// zip:///path/a.zip!/, entries zip:///path/a.zip!/dir/x.txt. The central directory is read here; stored and deflated
// entries are inflated with zlib. Folders implied by entry paths are listed too.
#include "../common.h"

#include <cstdio>
#include <ctime>
#include <map>
#include <zlib.h>

static uint32_t le(const std::string& b, size_t pos, int n)
{
	uint32_t v = 0;
	for (int i = n - 1; i >= 0; i--) v = (v << 8) | (unsigned char)b[pos + i];
	return v;
}

static bool readAt(FILE* f, long pos, size_t n, std::string& out)
{
	out.assign(n, '\0');
	return fseek(f, pos, SEEK_SET) == 0 && fread(&out[0], 1, n, f) == n;
}

// DOS date and time are local time.
static int64_t dosMicros(uint32_t date, uint32_t time)
{
	struct tm t = {};
	t.tm_year = (date >> 9) + 80;
	t.tm_mon = ((date >> 5) & 15) - 1;
	t.tm_mday = date & 31;
	t.tm_hour = time >> 11;
	t.tm_min = (time >> 5) & 63;
	t.tm_sec = (time & 31) * 2;
	t.tm_isdst = -1;
	return garvenexTimeFromUnixMillis((int64_t)mktime(&t) * 1000) * 1000;
}

struct ZipEntry
{
	bool dir = true;
	uint32_t method = 0, flags = 0, crc = 0, csize = 0, usize = 0, offset = 0;
	int64_t micros = 0;
};

struct ZipFileSystem : IFileSystem
{
	std::string m_sPath;
	ustr m_sRoot;
	std::map<std::string, ZipEntry> m_entries;      // inner path without trailing '/'; "" is the root

	std::vector<ustr> rootUris() override { return { m_sRoot }; }

	bool open(const std::string& sPath)
	{
		m_sPath = sPath;
		m_sRoot = u"zip" + pathToUri(sPath).substr(4) + u"!/";
		FILE* f = fopen(sPath.c_str(), "rb");
		if (!f) { setErrno(sPath); return false; }
		bool ok = parse(f);
		fclose(f);
		if (!ok) setError("FileCorruptedError", fromUtf8(sPath + ": not a readable zip archive"));
		return ok;
	}

	// The end-of-central-directory record lies in the last 64 KiB + 22 bytes.
	bool parse(FILE* f)
	{
		if (fseek(f, 0, SEEK_END) != 0) return false;
		long size = ftell(f), tailPos = size > 65557 ? size - 65557 : 0;
		std::string tail, cd;
		if (size < 22 || !readAt(f, tailPos, size - tailPos, tail)) return false;
		size_t eocd = tail.size() - 22;
		while (le(tail, eocd, 4) != 0x06054b50) if (eocd-- == 0) return false;
		uint32_t count = le(tail, eocd + 10, 2), cdSize = le(tail, eocd + 12, 4), cdPos = le(tail, eocd + 16, 4);
		if ((long)cdPos + (long)cdSize > size || !readAt(f, cdPos, cdSize, cd)) return false;
		m_entries[""] = ZipEntry();
		size_t pos = 0;
		for (uint32_t i = 0; i < count; i++) {
			if (pos + 46 > cd.size() || le(cd, pos, 4) != 0x02014b50) return false;
			uint32_t nameLen = le(cd, pos + 28, 2), skip = nameLen + le(cd, pos + 30, 2) + le(cd, pos + 32, 2);
			if (pos + 46 + skip > cd.size()) return false;
			std::string name = cd.substr(pos + 46, nameLen);
			for (char& c : name) if (c == '\\') c = '/';
			ZipEntry e;
			e.dir = !name.empty() && name.back() == '/';
			e.flags = le(cd, pos + 8, 2);
			e.method = le(cd, pos + 10, 2);
			e.micros = dosMicros(le(cd, pos + 14, 2), le(cd, pos + 12, 2));
			e.crc = le(cd, pos + 16, 4);
			e.csize = le(cd, pos + 20, 4);
			e.usize = le(cd, pos + 24, 4);
			e.offset = le(cd, pos + 42, 4);
			while (!name.empty() && name.back() == '/') name.pop_back();
			if (!name.empty()) m_entries[name] = e;
			for (size_t slash = name.find('/'); slash != std::string::npos; slash = name.find('/', slash + 1)) {
				ZipEntry& folder = m_entries[name.substr(0, slash)];
				if (!folder.micros) folder.micros = e.micros;
			}
			pos += 46 + skip;
		}
		return true;
	}

	// The inner path of a URI under the root; false (error set) when it names no entry.
	const ZipEntry* find(const ustr& sUri, std::string& inner)
	{
		if (startsWith(sUri, m_sRoot)) {
			inner = toUtf8(uriUnescape(sUri.substr(m_sRoot.size())));
			while (!inner.empty() && inner.back() == '/') inner.pop_back();
			auto it = m_entries.find(inner);
			if (it != m_entries.end()) return &it->second;
		}
		setError("FileNotFoundError", sUri + u" is not in the archive");
		return nullptr;
	}

	FileInfo infoOf(const std::string& inner, const ZipEntry& e)
	{
		FileInfo info;
		info.uri = m_sRoot + uriEscape(fromUtf8(inner), "!$&'()*+,;=:@/") + (e.dir && !inner.empty() ? u"/" : u"");
		std::string name = inner.empty() ? m_sPath : inner;
		info.name = fromUtf8(name.substr(name.rfind('/') + 1));
		info.type = e.dir ? 2 : 1;
		info.modifiedMicros = info.createdMicros = e.micros;
		info.attributes = info.name[0] == '.' ? 1 : 0;
		return info;
	}

	bool stat(const ustr& sUri, FileInfo& info) override
	{
		std::string inner;
		const ZipEntry* e = find(sUri, inner);
		if (e) info = infoOf(inner, *e);
		return e != nullptr;
	}

	bool list(const ustr& sFolderUri, std::vector<FileInfo>& items) override
	{
		std::string inner;
		if (!find(sFolderUri, inner)) return false;
		std::string prefix = inner.empty() ? "" : inner + "/";
		for (auto& kv : m_entries)
			if (!kv.first.empty() && kv.first.compare(0, prefix.size(), prefix) == 0 && kv.first.find('/', prefix.size()) == std::string::npos)
				items.push_back(infoOf(kv.first, kv.second));
		return true;
	}

	bool read(const ustr& sUri, std::string& bytes) override
	{
		std::string inner, local, data;
		const ZipEntry* e = find(sUri, inner);
		if (!e) return false;
		if (e->dir) { setError("FileError", sUri + u" is a folder"); return false; }
		if ((e->flags & 1) || (e->method != 0 && e->method != 8)) {
			setError("FileFormatNotSupportedError", sUri + u": encrypted or of an unsupported compression method");
			return false;
		}
		FILE* f = fopen(m_sPath.c_str(), "rb");
		if (!f) { setErrno(m_sPath); return false; }
		bool ok = readAt(f, e->offset, 30, local) && le(local, 0, 4) == 0x04034b50
			&& readAt(f, e->offset + 30 + le(local, 26, 2) + le(local, 28, 2), e->csize, data);
		fclose(f);
		if (ok && e->method == 0) bytes = data;
		else if (ok) {
			bytes.assign(e->usize, '\0');
			z_stream z = {};
			ok = inflateInit2(&z, -MAX_WBITS) == Z_OK;
			z.next_in = (Bytef*)data.data();
			z.avail_in = data.size();
			z.next_out = (Bytef*)&bytes[0];
			z.avail_out = bytes.size();
			ok = ok && inflate(&z, Z_FINISH) == Z_STREAM_END && z.total_out == e->usize;
			inflateEnd(&z);
		}
		if (ok && crc32(0, (const Bytef*)bytes.data(), bytes.size()) == e->crc) return true;
		setError("FileCorruptedError", sUri + u": damaged entry");
		return false;
	}
};

// A missing archive gives FileNotFoundError, one that is no zip FileCorruptedError; no instance then.
EXPORT IFileSystem* GARVENEX_FileSystem_CreateZipFileSystem(const char16_t* sUri)
{
	clearError();
	std::string path;
	if (!pathOf(U(sUri), path)) return nullptr;
	ZipFileSystem* p = new ZipFileSystem();
	if (p->open(path)) return p;
	delete p;
	return nullptr;
}
