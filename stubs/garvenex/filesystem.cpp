// Stands in for garvenex.dll's generic file-system machinery: the registry of file systems behind the
// FileSystemManager, folder cursors, file objects and the GARVENEX_FileSystem* exports working on any IFileSystem
// (local, zip, device or portal file system).
#include "../common.h"

#include <algorithm>
#include <cerrno>
#include <cstdio>
#include <fstream>
#include <sstream>
#include <sys/stat.h>

// ---- the interfaces of common.h ----

bool IFileSystem::owns(const ustr& sUri)
{
	for (const ustr& root : rootUris())
		if (startsWith(sUri, root)) return true;
	return false;
}

FileObjectCursor::FileObjectCursor(IFileSystem* pFileSystem, std::vector<FileInfo> items)
	: m_pFileSystem(pFileSystem), m_items(std::move(items))
{
	if (m_pFileSystem) m_pFileSystem->addRef();
}

FileObjectCursor::~FileObjectCursor()
{
	if (m_pFileSystem) m_pFileSystem->release();
}

// Before the first next() there is no current entry, nor after the last.
const FileInfo* FileObjectCursor::current()
{
	return m_bStarted && m_nPos < m_items.size() ? &m_items[m_nPos] : nullptr;
}

bool FileObjectCursor::next()
{
	if (!m_bStarted) m_bStarted = true;
	else if (m_nPos < m_items.size()) m_nPos++;
	return m_nPos < m_items.size();
}

// ---- the registry: file:// is the local file system, devices and portals add theirs ----

static std::mutex s_mutex;
static std::vector<IFileSystem*> s_fileSystems;     // one reference each

// GARVENEX_CleanupGlobalInstances drops the registered file systems.
static void dropAll()
{
	std::vector<IFileSystem*> all;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		all.swap(s_fileSystems);
	}
	for (IFileSystem* p : all) p->release();
}

void registerFileSystem(IFileSystem* pFileSystem)
{
	static std::once_flag once;
	std::call_once(once, [] { registerCleanup(dropAll); });
	if (!pFileSystem) return;
	std::lock_guard<std::mutex> lock(s_mutex);
	if (std::find(s_fileSystems.begin(), s_fileSystems.end(), pFileSystem) != s_fileSystems.end()) return;
	pFileSystem->addRef();
	s_fileSystems.push_back(pFileSystem);
}

void unregisterFileSystem(IFileSystem* pFileSystem)
{
	std::unique_lock<std::mutex> lock(s_mutex);
	auto it = std::find(s_fileSystems.begin(), s_fileSystems.end(), pFileSystem);
	if (it == s_fileSystems.end()) return;
	s_fileSystems.erase(it);
	lock.unlock();
	pFileSystem->release();
}

IFileSystem* fileSystemFor(const ustr& sUri)
{
	IFileSystem* pLocal = localFileSystem();
	if (pLocal->owns(sUri)) return pLocal;
	pLocal->release();
	std::lock_guard<std::mutex> lock(s_mutex);
	for (IFileSystem* p : s_fileSystems)
		if (p->owns(sUri)) { p->addRef(); return p; }
	return nullptr;
}

std::vector<ustr> registeredRootUris()
{
	std::vector<ustr> roots = { u"file:///" };
	std::lock_guard<std::mutex> lock(s_mutex);
	for (IFileSystem* p : s_fileSystems)
		for (const ustr& root : p->rootUris()) roots.push_back(root);
	return roots;
}

// ---- helpers ----

static bool matchOne(const ustr& s, size_t i, const ustr& m, size_t j)
{
	for (; j < m.size(); i++, j++) {
		if (m[j] == '*') {
			for (size_t k = i; k <= s.size(); k++)
				if (matchOne(s, k, m, j + 1)) return true;
			return false;
		}
		if (i >= s.size() || (m[j] != '?' && m[j] != s[i])) return false;
	}
	return i == s.size();
}

bool matchMask(const ustr& sName, const ustr& sMask)
{
	ustr name = lower(sName), mask = lower(sMask);
	if (mask.empty()) return true;
	size_t pos = 0;
	while (pos <= mask.size()) {
		size_t end = mask.find(u';', pos);
		if (end == ustr::npos) end = mask.size();
		ustr one = mask.substr(pos, end - pos);
		while (!one.empty() && one[0] == ' ') one.erase(0, 1);
		if (!one.empty() && matchOne(name, 0, one, 0)) return true;
		pos = end + 1;
	}
	return false;
}

// The mask filters files; folders are always listed, so that a caller can browse into them.
FileObjectCursor* createCursor(IFileSystem* pFileSystem, const ustr& sFolderUri, const ustr& sMask)
{
	FileInfo folder;
	if (!pFileSystem || !pFileSystem->stat(sFolderUri, folder)) return nullptr;
	if (folder.type != 2) {
		setError("FileError", sFolderUri + u" is not a folder");
		return nullptr;
	}
	std::vector<FileInfo> items, kept;
	if (!pFileSystem->list(folder.uri, items)) return nullptr;
	for (FileInfo& info : items)
		if (info.type == 2 || matchMask(info.name, sMask)) kept.push_back(info);
	std::sort(kept.begin(), kept.end(), [](const FileInfo& a, const FileInfo& b) {
		ustr la = lower(a.name), lb = lower(b.name);
		return la != lb ? la < lb : a.name < b.name;
	});
	return new FileObjectCursor(pFileSystem, kept);
}

bool writeFile(const std::string& sPath, const std::string& bytes)
{
	FILE* f = fopen(sPath.c_str(), "wb");
	if (!f) { setErrno(sPath); return false; }
	bool ok = fwrite(bytes.data(), 1, bytes.size(), f) == bytes.size();
	if (!ok) setErrno(sPath);
	if (fclose(f) != 0 && ok) { setErrno(sPath); ok = false; }
	return ok;
}

bool readFile(const std::string& sPath, std::string& bytes)
{
	struct stat st;
	if (stat(sPath.c_str(), &st) != 0) return false;
	if (!S_ISREG(st.st_mode)) { errno = EISDIR; return false; }
	std::ifstream in(sPath, std::ios::binary);
	if (!in) return false;
	std::ostringstream out;
	out << in.rdbuf();
	bytes = out.str();
	return true;
}

bool makeDirs(const std::string& sPath)
{
	for (size_t slash = 0; slash != std::string::npos; ) {
		slash = sPath.find('/', slash + 1);
		std::string part = sPath.substr(0, slash);
		if (mkdir(part.c_str(), 0777) != 0 && errno != EEXIST) { setErrno(part); return false; }
	}
	return true;
}

bool pathOf(const ustr& sUri, std::string& sPath)
{
	sPath = uriToPath(sUri);
	if (sPath.empty()) setError("FileError", sUri + u" is not a file URI");
	return !sPath.empty();
}

ustr fileIconUri(const ustr& sExt)
{
	return sExt.empty() ? ustr(u"icon:file") : u"icon:file?ext=" + uriEscape(lower(sExt), "");
}

// ---- GARVENEX_FileSystem*: any file system ----

EXPORT void* GARVENEX_FileSystem_CopyFile(IFileSystem* pFileSystem, const char16_t* sSrcUri, const char16_t* sDstUri)
{
	clearError();
	std::string bytes, dst;
	if (pFileSystem && pathOf(U(sDstUri), dst) && pFileSystem->read(U(sSrcUri), bytes)) writeFile(dst, bytes);
	return nullptr;
}

EXPORT StringEnum* GARVENEX_FileSystemCreateRootURIEnum(IFileSystem* pFileSystem)
{
	if (!pFileSystem) return nullptr;
	StringEnum* e = new StringEnum();
	e->m_items = pFileSystem->rootUris();
	return e;
}

EXPORT char16_t* GARVENEX_FileSystemRootURIGetNext(IFileSystem* pFileSystem, StringEnum* e)
{
	return pFileSystem && e ? e->nextRaw() : nullptr;
}

EXPORT FileObjectCursor* GARVENEX_FileSystemCreateFolderContentsCursor(IFileSystem* pFileSystem, const char16_t* sUri)
{
	clearError();
	return createCursor(pFileSystem, U(sUri), u"");
}

// The cursors list every item that the file system gives, virtual ones included.
EXPORT FileObjectCursor* GARVENEX_FileSystemCreateVirtualFolderContentsCursor(IFileSystem* pFileSystem, const char16_t* sUri)
{
	clearError();
	return createCursor(pFileSystem, U(sUri), u"");
}

EXPORT FileObject* GARVENEX_FileSystemCreateFileObject(IFileSystem* pFileSystem, const char16_t* sUri)
{
	clearError();
	FileObject* p = new FileObject();
	if (pFileSystem && pFileSystem->stat(U(sUri), p->m_info)) return p;
	delete p;
	return nullptr;
}

// ---- file objects: a cursor answers for its current entry ----

static const FileInfo* infoOf(FileObject* p)
{
	return p ? p->current() : nullptr;
}

EXPORT int GARVENEX_FileObjectGetType(FileObject* p) { const FileInfo* i = infoOf(p); return i ? i->type : 0; }
EXPORT int GARVENEX_FileObjectIsFile(FileObject* p) { const FileInfo* i = infoOf(p); return i && i->type == 1; }
EXPORT int GARVENEX_FileObjectIsFolder(FileObject* p) { const FileInfo* i = infoOf(p); return i && i->type == 2; }
EXPORT int GARVENEX_FileObjectMightContainFolders(FileObject* p) { return GARVENEX_FileObjectIsFolder(p); }
EXPORT int GARVENEX_FileObjectMightContainNonVirtualItems(FileObject* p) { const FileInfo* i = infoOf(p); return i && i->type == 2 && !i->isVirtual; }
EXPORT char16_t* GARVENEX_FileObjectGetName(FileObject* p) { const FileInfo* i = infoOf(p); return i ? dupW(i->name) : nullptr; }
EXPORT int64_t GARVENEX_FileObjectGetModifiedTimeMicros(FileObject* p) { const FileInfo* i = infoOf(p); return i ? i->modifiedMicros : 0; }
EXPORT int64_t GARVENEX_FileObjectGetCreatedTimeMicros(FileObject* p) { const FileInfo* i = infoOf(p); return i ? i->createdMicros : 0; }
EXPORT char16_t* GARVENEX_FileObjectGetURI(FileObject* p) { const FileInfo* i = infoOf(p); return i ? dupW(i->uri) : nullptr; }
EXPORT int GARVENEX_FileObjectCursorGetAttributes(FileObject* p) { const FileInfo* i = infoOf(p); return i ? i->attributes : 0; }

EXPORT char16_t* GARVENEX_FileObjectGetIconURI(FileObject* p, int bOpen)
{
	const FileInfo* i = infoOf(p);
	if (!i) return nullptr;
	if (i->type == 2) return dupW(bOpen ? u"icon:folder-open" : u"icon:folder");
	return dupW(fileIconUri(extensionOf(i->name)));
}

EXPORT int GARVENEX_FileObjectCursorNext(FileObjectCursor* p)
{
	return p && p->next();
}

EXPORT FileObjectCursor* GARVENEX_CreateSubFolderCursor(FileObjectCursor* p)
{
	clearError();
	const FileInfo* i = infoOf(p);
	return i && i->type == 2 ? createCursor(p->m_pFileSystem, i->uri, u"") : nullptr;
}
