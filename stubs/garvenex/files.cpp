// Stands in for garvenex.dll's file and folder operations of ISYSTEM (Garvenex.System): they work on the local file
// system through file URIs; the recycle bin is the freedesktop trash ($XDG_DATA_HOME/Trash, else ~/.local/share/Trash).
#include "../common.h"

#include <cerrno>
#include <ctime>
#include <fcntl.h>
#include <ftw.h>
#include <random>
#include <sys/stat.h>
#include <unistd.h>

typedef int (*ProgressCallback)(int64_t nPosition, int64_t nTotal);   // 0 cancels

static bool exists(const std::string& sPath)
{
	struct stat st;
	return lstat(sPath.c_str(), &st) == 0;
}

static bool failExisting(const std::string& sPath)
{
	setError("FileError", fromUtf8(sPath + " exists already"));
	return false;
}

static int removeEntry(const char* p, const struct stat*, int, struct FTW*)
{
	return remove(p);
}

static bool removeTree(const std::string& sPath)
{
	if (nftw(sPath.c_str(), removeEntry, 16, FTW_DEPTH | FTW_PHYS) == 0) return true;
	setErrno(sPath);
	return false;
}

// Copies in chunks into "<target>.part", calling the callback per chunk, then renames it onto the target.
static bool copyPath(const std::string& sSrc, const std::string& sDst, bool bReplace, ProgressCallback cb)
{
	int in = open(sSrc.c_str(), O_RDONLY);
	if (in < 0) { setErrno(sSrc); return false; }
	struct stat st;
	fstat(in, &st);
	if (S_ISDIR(st.st_mode)) { close(in); errno = EISDIR; setErrno(sSrc); return false; }
	if (!bReplace && exists(sDst)) { close(in); return failExisting(sDst); }
	std::string part = sDst + ".part";
	int out = open(part.c_str(), O_WRONLY | O_CREAT | O_TRUNC, st.st_mode & 0777);
	if (out < 0) { setErrno(sDst); close(in); return false; }
	static const size_t CHUNK = 64 * 1024;
	std::vector<char> buf(CHUNK);
	int64_t pos = 0;
	bool ok = true;
	for (ssize_t n; ok && (n = read(in, buf.data(), CHUNK)) != 0;) {
		if (n < 0 || write(out, buf.data(), n) != n) { setErrno(n < 0 ? sSrc : sDst); ok = false; break; }
		pos += n;
		if (cb && !cb(pos, st.st_size)) { setError("FileError", fromUtf8("copying " + sSrc + " was cancelled")); ok = false; }
	}
	close(in);
	if (close(out) != 0 && ok) { setErrno(sDst); ok = false; }
	if (ok && rename(part.c_str(), sDst.c_str()) != 0) { setErrno(sDst); ok = false; }
	if (!ok) unlink(part.c_str());
	return ok;
}

static bool movePath(const std::string& sSrc, const std::string& sDst, bool bReplace, ProgressCallback cb)
{
	struct stat st;
	if (lstat(sSrc.c_str(), &st) != 0) { setErrno(sSrc); return false; }
	if (!bReplace && exists(sDst)) return failExisting(sDst);
	if (rename(sSrc.c_str(), sDst.c_str()) == 0) {
		if (cb) cb(st.st_size, st.st_size);
		return true;
	}
	if (errno != EXDEV) { setErrno(sSrc); return false; }
	if (!copyPath(sSrc, sDst, bReplace, cb)) return false;
	if (unlink(sSrc.c_str()) != 0) { setErrno(sSrc); return false; }
	return true;
}

EXPORT int64_t GARVENEX_ISYSTEM_getFileSize(const char16_t* sUri)
{
	clearError();
	std::string p;
	struct stat st;
	if (!pathOf(U(sUri), p)) return 0;
	if (stat(p.c_str(), &st) != 0) { setErrno(p); return 0; }
	return st.st_size;
}

// A folder URI ends with '/': FolderExists wants one naming a directory, FileExists a file URI naming no directory.
static int existsAs(const char16_t* sUri, bool bFolder)
{
	UriParts u;
	u.parse(U(sUri));
	std::string p = uriToPath(U(sUri));
	struct stat st;
	return !p.empty() && u.isFolder() == bFolder && stat(p.c_str(), &st) == 0 && S_ISDIR(st.st_mode) == bFolder;
}

EXPORT int GARVENEX_ISYSTEM_FileExists(const char16_t* sUri) { return existsAs(sUri, false); }
EXPORT int GARVENEX_ISYSTEM_FolderExists(const char16_t* sUri) { return existsAs(sUri, true); }

EXPORT void GARVENEX_ISYSTEM_CopyFile(const char16_t* sSrc, const char16_t* sDst, int bReplace, ProgressCallback cb)
{
	clearError();
	std::string src, dst;
	if (pathOf(U(sSrc), src) && pathOf(U(sDst), dst)) copyPath(src, dst, bReplace, cb);
}

EXPORT void GARVENEX_ISYSTEM_MoveFileWithProgress(const char16_t* sSrc, const char16_t* sDst, int bReplace, ProgressCallback cb)
{
	clearError();
	std::string src, dst;
	if (pathOf(U(sSrc), src) && pathOf(U(sDst), dst)) movePath(src, dst, bReplace, cb);
}

EXPORT void GARVENEX_ISYSTEM_MoveFile(const char16_t* sSrc, const char16_t* sDst, int bReplace)
{
	GARVENEX_ISYSTEM_MoveFileWithProgress(sSrc, sDst, bReplace, nullptr);
}

EXPORT int GARVENEX_ISYSTEM_DeleteFile(const char16_t* sUri)
{
	clearError();
	std::string p;
	if (!pathOf(U(sUri), p)) return 0;
	if (unlink(p.c_str()) == 0) return 1;
	setErrno(p);
	return 0;
}

// Moves the file or folder to Trash/files/<name> and writes Trash/info/<name>.trashinfo.
EXPORT int GARVENEX_ISYSTEM_DeleteFileToRecycleBin(const char16_t* sUri)
{
	clearError();
	std::string p;
	if (!pathOf(U(sUri), p)) return 0;
	if (!exists(p)) { errno = ENOENT; setErrno(p); return 0; }
	const char* data = getenv("XDG_DATA_HOME");
	std::string trash = (data && *data) ? std::string(data) + "/Trash" : home() + "/.local/share/Trash";
	std::string base = p.substr(p.rfind('/') + 1), name = base;
	if (!makeDirs(trash + "/files") || !makeDirs(trash + "/info")) return 0;
	int fd;
	for (int i = 2; (fd = open((trash + "/info/" + name + ".trashinfo").c_str(), O_WRONLY | O_CREAT | O_EXCL, 0600)) < 0; i++) {
		if (errno != EEXIST) { setErrno(trash); return 0; }
		name = base + "." + std::to_string(i);
	}
	char date[32];
	time_t now = time(nullptr);
	strftime(date, sizeof(date), "%Y-%m-%dT%H:%M:%S", localtime(&now));
	std::string info = "[Trash Info]\nPath=" + toUtf8(uriEscape(fromUtf8(p), "/")) + "\nDeletionDate=" + date + "\n";
	bool ok = write(fd, info.data(), info.size()) == (ssize_t)info.size();
	close(fd);
	if (ok && movePath(p, trash + "/files/" + name, false, nullptr)) return 1;
	unlink((trash + "/info/" + name + ".trashinfo").c_str());
	return 0;
}

EXPORT void* GARVENEX_ISYSTEM_CreateFolder(const char16_t* sUri, int bFailExist)
{
	clearError();
	std::string p;
	if (!pathOf(U(sUri), p)) return nullptr;
	if (exists(p)) { if (bFailExist) failExisting(p); return nullptr; }
	makeDirs(p);
	return nullptr;
}

EXPORT int GARVENEX_ISYSTEM_DeleteNonEmptyFolder(const char16_t* sUri)
{
	clearError();
	std::string p;
	return pathOf(U(sUri), p) && removeTree(p);
}

EXPORT char16_t* GARVENEX_ISYSTEM_createFolderWithUniqueName(const char16_t* sParentUri, const char16_t* sPrefix, const char16_t* sSuffix)
{
	clearError();
	std::string parent;
	if (!pathOf(U(sParentUri), parent)) return nullptr;
	if (parent.back() != '/') parent += '/';
	for (int i = 1; ; i++) {
		std::string p = parent + toUtf8(U(sPrefix)) + std::to_string(i) + toUtf8(U(sSuffix));
		if (mkdir(p.c_str(), 0777) == 0) return dupW(pathToUri(p));
		if (errno != EEXIST) { setErrno(p); return nullptr; }
	}
}

// ---- temporary files, removed by DeleteAllCreatedTempFiles ----

static std::mutex s_tempMutex;
static std::vector<std::string> s_temps;

static char16_t* createTemp(const char16_t* sPrefix, const char16_t* sSuffix, bool bFolder)
{
	clearError();
	static std::mt19937 rng(std::random_device{}());
	static const char* CHARS = "abcdefghijklmnopqrstuvwxyz0123456789";
	std::lock_guard<std::mutex> lock(s_tempMutex);
	for (;;) {
		std::string r;
		for (int i = 0; i < 8; i++) r += CHARS[rng() % 36];
		std::string p = tempDir() + "/" + toUtf8(U(sPrefix)) + r + toUtf8(U(sSuffix));
		int fd = bFolder ? mkdir(p.c_str(), 0700) : open(p.c_str(), O_WRONLY | O_CREAT | O_EXCL, 0600);
		if (fd < 0 && errno == EEXIST) continue;
		if (fd < 0) { setErrno(p); return nullptr; }
		if (!bFolder) close(fd);
		s_temps.push_back(p);
		return dupW(pathToUri(p));
	}
}

EXPORT char16_t* GARVENEX_ISYSTEM_CreateTempFile(const char16_t* sPrefix, const char16_t* sSuffix) { return createTemp(sPrefix, sSuffix, false); }
EXPORT char16_t* GARVENEX_ISYSTEM_CreateTempFolder(const char16_t* sPrefix, const char16_t* sSuffix) { return createTemp(sPrefix, sSuffix, true); }

EXPORT void GARVENEX_ISYSTEM_DeleteAllCreatedTempFiles()
{
	clearError();
	std::lock_guard<std::mutex> lock(s_tempMutex);
	for (const std::string& p : s_temps) if (exists(p)) removeTree(p);
	s_temps.clear();
}

// ---- names ----

// The Windows set <>:"/\|?* and control characters are replaced; a path keeps its separators and, when asked,
// the colon of its drive letter.
static char16_t* fixChars(const ustr& s, const ustr& sReplacement, bool bPath, bool bDrive)
{
	ustr out;
	for (size_t i = 0; i < s.size(); i++) {
		char16_t c = s[i];
		bool keep = (bPath && (c == '/' || c == '\\')) || (bDrive && i == 1 && c == ':');
		if (!keep && (c < 32 || ustr(u"<>:\"/\\|?*").find(c) != ustr::npos)) out += sReplacement;
		else out += c;
	}
	return dupW(out);
}

EXPORT char16_t* GARVENEX_ISYSTEM_FixInvalidCharsInFilename(const char16_t* sName, const char16_t* sReplacement)
{
	return sName ? fixChars(U(sName), U(sReplacement), false, false) : nullptr;
}

EXPORT char16_t* GARVENEX_ISYSTEM_FixInvalidCharsInPath(const char16_t* sPath, const char16_t* sReplacement, int bDrive)
{
	return sPath ? fixChars(U(sPath), U(sReplacement), true, bDrive) : nullptr;
}

// file:///src/a/b.txt from file:///src/ to file:///dst/ gives file:///dst/a/b.txt; NULL when not under the source.
EXPORT char16_t* GARVENEX_ISYSTEM_convertUriFromSourceToDestinationFolder(const char16_t* sUri, const char16_t* sSrc, const char16_t* sDst)
{
	UriParts u, src, dst;
	u.parse(U(sUri)); src.parse(U(sSrc)); dst.parse(U(sDst));
	ustr s = u.toString(), from = src.toString(), to = dst.toString();
	if (from.empty() || from.back() != '/') from += u'/';
	if (to.empty() || to.back() != '/') to += u'/';
	if (s.size() <= from.size() || !startsWith(s, from)) return nullptr;
	return dupW(to + s.substr(from.size()));
}
