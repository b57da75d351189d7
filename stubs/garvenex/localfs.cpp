// Stands in for garvenex.dll's local file system (FileSystemWin32, garvenex::win32::CFileManager): the POSIX
// file system under file:///, and computer:// names (home, mydocs, ...) turned into file URIs.
#include "../common.h"

#include <dirent.h>
#include <fcntl.h>
#include <sys/stat.h>

static int64_t micros(const struct statx_timestamp& t)
{
	return (int64_t)t.tv_sec * 1000000 + t.tv_nsec / 1000 + GARVENEX_EPOCH_OFFSET_MS * 1000;
}

static bool statPath(const std::string& sPath, FileInfo& info)
{
	struct statx st;
	if (statx(AT_FDCWD, sPath.c_str(), 0, STATX_BASIC_STATS | STATX_BTIME, &st) != 0) { setErrno(sPath); return false; }
	info = FileInfo();
	info.uri = pathToUri(sPath);
	size_t slash = sPath.rfind('/');
	info.name = sPath == "/" ? u"/" : fromUtf8(sPath.substr(slash + 1));
	info.type = S_ISDIR(st.stx_mode) ? 2 : 1;
	info.modifiedMicros = micros(st.stx_mtime);
	info.createdMicros = (st.stx_mask & STATX_BTIME) ? micros(st.stx_btime) : info.modifiedMicros;
	info.attributes = (info.name[0] == '.' ? 1 : 0) | ((st.stx_mode & S_IWUSR) ? 0 : 2);
	return true;
}

struct LocalFileSystem : IFileSystem
{
	void addRef() override {}
	void release() override {}
	std::vector<ustr> rootUris() override { return { u"file:///" }; }
	bool owns(const ustr& sUri) override { return lower(sUri.substr(0, 5)) == u"file:"; }

	bool stat(const ustr& sUri, FileInfo& info) override
	{
		std::string p;
		return pathOf(sUri, p) && statPath(p, info);
	}

	bool list(const ustr& sFolderUri, std::vector<FileInfo>& items) override
	{
		std::string p;
		if (!pathOf(sFolderUri, p)) return false;
		DIR* d = opendir(p.c_str());
		if (!d) { setErrno(p); return false; }
		if (p.back() != '/') p += '/';
		while (dirent* e = readdir(d)) {
			std::string name = e->d_name;
			FileInfo info;
			if (name != "." && name != ".." && statPath(p + name, info)) items.push_back(info);
		}
		closedir(d);
		return true;
	}

	bool read(const ustr& sUri, std::string& bytes) override
	{
		std::string p;
		if (!pathOf(sUri, p)) return false;
		if (!readFile(p, bytes)) { setErrno(p); return false; }
		return true;
	}
};

IFileSystem* localFileSystem()
{
	static LocalFileSystem s_local;
	return &s_local;
}

EXPORT IFileSystem* GARVENEX_FileSystemCreateWin32()
{
	return localFileSystem();
}

// computer://<name>/rest gives the file URI of that folder plus rest; file URIs stay; others give NULL.
EXPORT char16_t* GARVENEX_FileSystemWin32toFileURI(IFileSystem* pFileSystem, const char16_t* sUri)
{
	UriParts u;
	if (!pFileSystem || !u.parse(U(sUri))) return nullptr;
	ustr scheme = lower(u.scheme);
	if (scheme == u"file") return dupW(U(sUri));
	if (scheme != u"computer") return nullptr;
	std::string name = toUtf8(lower(u.host)), dir;
	if (name == "home") dir = home();
	else if (name == "mydocs") dir = xdgUserDir("DOCUMENTS", "Documents");
	else if (name == "mymusic") dir = xdgUserDir("MUSIC", "Music");
	else if (name == "mypictures") dir = xdgUserDir("PICTURES", "Pictures");
	else if (name == "myvideos") dir = xdgUserDir("VIDEOS", "Videos");
	else if (name == "desktop") dir = xdgUserDir("DESKTOP", "Desktop");
	else return nullptr;
	ustr folder = pathToUri(dir);
	if (folder.back() != '/') folder += u'/';
	ustr rest = u.path.empty() || u.path[0] != '/' ? u.path : u.path.substr(1);
	return dupW(folder + rest);
}
