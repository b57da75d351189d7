// stubs/common.h: what the stand-ins of garvenex.dll (libgarvenex.so) and portal.dll (libportal.so) share.
// The helpers declared here live in libgarvenex.so (stubs/garvenex/base.cpp, uri.cpp, filesystem.cpp);
// libportal.so links against it. See shared conventions in the README.
#pragma once

#include <atomic>
#include <cstdint>
#include <cstdlib>
#include <functional>
#include <mutex>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

typedef std::u16string ustr;

// ---- strings: the C# passes and reads UTF-16 ----
ustr U(const char16_t* s);                  // NULL gives ""
std::string toUtf8(const ustr& s);
ustr fromUtf8(const std::string& s);
char16_t* dupW(const ustr& s);              // malloc'd, NUL-terminated; freed by GARVENEX_freeWideString / PORTAL_ReleaseString
char16_t* dupW8(const std::string& s);      // the same from UTF-8
ustr lower(const ustr& s);                  // ASCII lower case
bool startsWith(const ustr& s, const ustr& prefix);
std::string tempDir();                      // $TMPDIR, else /tmp
std::string home();                         // $HOME, else /
std::string xdgUserDir(const std::string& sName, const std::string& sFallback);   // ~/.config/user-dirs.dirs, else ~/<fallback>

// ---- objects: one reference per pointer handed to the C#, released by GARVENEX_IBase_Release ----
struct IBase
{
	std::atomic<int> m_nRefs{1};
	virtual ~IBase() {}
	virtual void addRef() { ++m_nRefs; }
	virtual void release() { if (--m_nRefs == 0) delete this; }
};

// An object that lives for the process: releases are ignored.
struct IStatic : IBase
{
	void addRef() override {}
	void release() override {}
};

// A string object, read by GARVENEX_getString (Garvenex.String).
struct StringObject : IBase
{
	ustr m_sValue;
	explicit StringObject(const ustr& s) : m_sValue(s) {}
};

// Enumerations: GARVENEX_EnumHasMore is true while items remain.
struct IEnum : IBase
{
	virtual bool hasMore() = 0;
};

struct StringEnum : IEnum
{
	std::vector<ustr> m_items;
	size_t m_nPos = 0;
	bool hasMore() override { return m_nPos < m_items.size(); }
	bool next(ustr& s) { if (!hasMore()) return false; s = m_items[m_nPos++]; return true; }
	char16_t* nextRaw() { ustr s; return next(s) ? dupW(s) : nullptr; }
	StringObject* nextObject() { ustr s; return next(s) ? new StringObject(s) : nullptr; }
};

struct ObjectEnum : IEnum
{
	std::vector<IBase*> m_items;                // one reference each
	size_t m_nPos = 0;
	~ObjectEnum() { for (IBase* p : m_items) p->release(); }
	bool hasMore() override { return m_nPos < m_items.size(); }
	IBase* next() { if (!hasMore()) return nullptr; IBase* p = m_items[m_nPos++]; p->addRef(); return p; }
};

// ---- the per-thread last error of garvenex (Error.GetLast maps the type) ----
void clearError();
void setError(const char* sType, const ustr& sMessage);
void setErrno(const std::string& sPath);    // from errno: FileNotFoundError, FileAccessDeniedError, else FileError

// GARVENEX_CleanupGlobalInstances calls what was registered here.
void registerCleanup(std::function<void()> fn);

// ---- time: garvenex time is milliseconds since 1900-01-01 UTC ----
const int64_t GARVENEX_EPOCH_OFFSET_MS = 2208988800000LL;   // 1900-01-01 to 1970-01-01
int64_t unixMillisNow();
inline int64_t garvenexTimeFromUnixMillis(int64_t ms) { return ms + GARVENEX_EPOCH_OFFSET_MS; }

// ---- URIs (RFC 3986, escaped form) ----
struct UriParts
{
	ustr scheme, userInfo, host, port, path, query, fragment;   // escaped
	bool hasAuthority = false, hasQuery = false, hasFragment = false;
	bool parse(const ustr& s);
	ustr toString() const;
	bool isFolder() const;
	ustr lastSegment() const;               // escaped, without a trailing '/'
};
ustr uriEscape(const ustr& s, const char* keep);          // keep: characters besides the unreserved ones left as they are
ustr uriUnescape(const ustr& s);
ustr pathToUri(const std::string& sPath);                 // a folder (existing directory, or trailing '/') gives a folder URI
std::string uriToPath(const ustr& sUri);                  // "" when not a file URI
bool pathOf(const ustr& sUri, std::string& sPath);        // uriToPath; false (FileError set) when not a file URI
ustr parentUri(const ustr& sUri);                         // "" when none
ustr uriFilename(const ustr& sUri);                       // unescaped last segment of a file URI
ustr extensionOf(const ustr& sName);                      // ".txt", "" when none

// ---- file systems: implemented by the local, zip and device file systems and by libportal ----
struct FileInfo
{
	ustr uri;                               // escaped URI
	ustr name;                              // unescaped item name
	int type = 0;                           // 1 file, 2 folder
	int64_t modifiedMicros = 0, createdMicros = 0;   // since 1900-01-01 UTC
	int attributes = 0;                     // 1 hidden, 2 read-only
	bool isVirtual = false;
};

struct IFileSystem : IBase
{
	virtual std::vector<ustr> rootUris() = 0;
	virtual bool stat(const ustr& sUri, FileInfo& info) = 0;                 // false (error set) when missing
	virtual bool list(const ustr& sFolderUri, std::vector<FileInfo>& items) = 0;
	virtual bool read(const ustr& sUri, std::string& bytes) = 0;
	virtual bool owns(const ustr& sUri);    // the URI lies under one of its roots
};

// A file object (GARVENEX_FileObject*).
struct FileObject : IBase
{
	FileInfo m_info;
	virtual const FileInfo* current() { return &m_info; }
};

// A cursor is the file object of its current entry; Next moves on; entries sorted by name.
struct FileObjectCursor : FileObject
{
	IFileSystem* m_pFileSystem;             // one reference
	std::vector<FileInfo> m_items;
	size_t m_nPos = 0;
	bool m_bStarted = false;
	FileObjectCursor(IFileSystem* pFileSystem, std::vector<FileInfo> items);
	~FileObjectCursor();
	const FileInfo* current() override;
	bool next();
};

// The file-system manager's registry: file:// is the local file system; devices add theirs.
void registerFileSystem(IFileSystem* pFileSystem);          // adds a reference
void unregisterFileSystem(IFileSystem* pFileSystem);
IFileSystem* fileSystemFor(const ustr& sUri);               // a new reference, NULL when none
IFileSystem* localFileSystem();                             // a new reference
std::vector<ustr> registeredRootUris();                     // file:/// and the roots of every registered file system
bool matchMask(const ustr& sName, const ustr& sMask);       // "*.jpg;*.png", case-insensitive; empty matches all
FileObjectCursor* createCursor(IFileSystem* pFileSystem, const ustr& sFolderUri, const ustr& sMask);  // NULL (error set) when not a folder
bool writeFile(const std::string& sPath, const std::string& bytes);
bool readFile(const std::string& sPath, std::string& bytes);   // a regular file's bytes; false (errno set, no error set) otherwise
bool makeDirs(const std::string& sPath);    // mkdir -p; false (error set) when it fails
ustr fileIconUri(const ustr& sExt);         // the icon URI of a file with that extension ("" for none)

// ---- /proc and the stand-in monitor of SystemInformation ----
std::string processExe(int nPid);           // the executable's path, "" when unreadable
std::string processName(int nPid);          // /proc/<pid>/comm, "" when unreadable
struct MonitorInfo { int x, y, width, height, bitsPerPixel, dpi; };
const MonitorInfo& standInMonitor();
