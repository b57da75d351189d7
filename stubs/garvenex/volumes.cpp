// Stands in for garvenex.dll's FileSystemManager and FileSystemVolume: root URIs, traces, file objects and cursors
// through the file system owning a URI, and volumes read from /proc/self/mountinfo (a mount with storage is a
// volume; its Id is the device number). The stand-in sees no hot-plug: volume listeners are kept, never called.
#include "../common.h"

#include <algorithm>
#include <cctype>
#include <dirent.h>
#include <fstream>
#include <sstream>
#include <sys/statvfs.h>

// ---- file system manager ----

EXPORT StringEnum* GARVENEX_FileSystemManagerGetRootURIEnum()
{
	StringEnum* e = new StringEnum();
	e->m_items = registeredRootUris();
	return e;
}

EXPORT char16_t* GARVENEX_FileSystemGetNextRootUri(StringEnum* e) { return e ? e->nextRaw() : nullptr; }

// Every folder from the root of the owning file system down to the URI, the URI last.
EXPORT StringEnum* GARVENEX_FileSystemManagerTraceFromRootEnum(const char16_t* sUri)
{
	clearError();
	IFileSystem* fs = fileSystemFor(U(sUri));
	if (!fs) return nullptr;
	StringEnum* e = new StringEnum();
	for (ustr u = U(sUri); !u.empty() && fs->owns(u); u = parentUri(u)) e->m_items.insert(e->m_items.begin(), u);
	fs->release();
	return e;
}

EXPORT char16_t* GARVENEX_FileSystemGetNextTraceFromRootUri(StringEnum* e) { return e ? e->nextRaw() : nullptr; }

EXPORT FileObject* GARVENEX_FileSystemManagerGetFileObject(const char16_t* sUri)
{
	clearError();
	IFileSystem* fs = fileSystemFor(U(sUri));
	FileObject* p = new FileObject();
	bool ok = fs && fs->stat(U(sUri), p->m_info);
	if (fs) fs->release();
	if (ok) return p;
	delete p;
	return nullptr;
}

static FileObjectCursor* cursorFor(const ustr& sUri, const ustr& sMask)
{
	clearError();
	IFileSystem* fs = fileSystemFor(sUri);
	if (!fs) return nullptr;
	FileObjectCursor* p = createCursor(fs, sUri, sMask);
	fs->release();
	return p;
}

EXPORT FileObjectCursor* GARVENEX_FileSystemManagerCreateFolderContentsCursor(const char16_t* sUri, const char16_t* sMask)
{
	return cursorFor(U(sUri), U(sMask));
}

EXPORT FileObjectCursor* GARVENEX_FileSystemManagerCreateVirtualFolderContentsCursor(const char16_t* sUri)
{
	return cursorFor(U(sUri), u"");
}

static int existsAs(const ustr& sUri, int nType)
{
	IFileSystem* fs = fileSystemFor(sUri);
	FileInfo info;
	bool ok = fs && fs->stat(sUri, info) && info.type == nType;
	if (fs) fs->release();
	return ok;
}

EXPORT int GARVENEX_FileSystemManagerFileExists(const char16_t* sUri) { return existsAs(U(sUri), 1); }
EXPORT int GARVENEX_FileSystemManagerFolderExists(const char16_t* sUri) { return existsAs(U(sUri), 2); }

static int64_t freeSpace(const std::string& sPath)
{
	struct statvfs st;
	if (statvfs(sPath.c_str(), &st) != 0) { setErrno(sPath); return -1; }
	return (int64_t)st.f_bavail * st.f_frsize;
}

EXPORT int64_t GARVENEX_FileSystemManagerGetAvailableSpaceInFolder(const char16_t* sUri)
{
	clearError();
	std::string p;
	return pathOf(U(sUri), p) ? freeSpace(p) : -1;
}

// ---- volume listeners ----

typedef void (*VolumeCallback)(const char16_t* sUri);
struct VolumeListener { VolumeCallback added, removed; };

static std::mutex s_listenersMutex;
static std::vector<VolumeListener*> s_listeners;

static void dropListeners()
{
	std::lock_guard<std::mutex> lock(s_listenersMutex);
	for (VolumeListener* p : s_listeners) delete p;
	s_listeners.clear();
}

EXPORT VolumeListener* GARVENEX_FileSystemManagerAddVolumeListener(VolumeCallback added, VolumeCallback removed)
{
	static std::once_flag once;
	std::call_once(once, [] { registerCleanup(dropListeners); });
	std::lock_guard<std::mutex> lock(s_listenersMutex);
	s_listeners.push_back(new VolumeListener{ added, removed });
	return s_listeners.back();
}

EXPORT int GARVENEX_FileSystemManagerRemoveVolumeListener(VolumeListener* p)
{
	std::lock_guard<std::mutex> lock(s_listenersMutex);
	auto it = std::find(s_listeners.begin(), s_listeners.end(), p);
	if (it == s_listeners.end()) return 0;
	s_listeners.erase(it);
	delete p;
	return 1;
}

// ---- volumes ----

struct Volume : IBase
{
	std::string id, device, label;
	std::vector<std::string> mounts;
};

// mountinfo escapes blanks and backslashes as \ooo.
static std::string unescapeOctal(const std::string& s)
{
	std::string out;
	for (size_t i = 0; i < s.size(); i++) {
		if (s[i] == '\\' && i + 3 < s.size() && isdigit((unsigned char)s[i + 1])) { out += (char)std::stoi(s.substr(i + 1, 3), nullptr, 8); i += 3; }
		else out += s[i];
	}
	return out;
}

// The label of a device from /dev/disk/by-label, else its name.
static std::string labelOf(const std::string& sDevice)
{
	char real[4096];
	std::string dev = realpath(sDevice.c_str(), real) ? real : sDevice;
	std::string dir = "/dev/disk/by-label/";
	if (DIR* d = opendir(dir.c_str())) {
		while (dirent* e = readdir(d)) {
			if (e->d_name[0] == '.' || !realpath((dir + e->d_name).c_str(), real) || dev != real) continue;
			std::string label = unescapeOctal(e->d_name);
			closedir(d);
			return label;
		}
		closedir(d);
	}
	return dev.substr(dev.rfind('/') + 1);
}

// Read afresh on each call: mounts with storage, grouped by device number.
static std::vector<Volume*> readVolumes()
{
	std::vector<Volume*> volumes;
	std::ifstream in("/proc/self/mountinfo");
	std::string line;
	while (std::getline(in, line)) {
		std::istringstream ss(line);
		std::string mountId, parent, devNo, root, mountPoint, field, type, source;
		ss >> mountId >> parent >> devNo >> root >> mountPoint;
		while (ss >> field && field != "-") {}
		ss >> type >> source;
		mountPoint = unescapeOctal(mountPoint);
		struct statvfs st;
		if (statvfs(mountPoint.c_str(), &st) != 0 || st.f_blocks == 0) continue;
		auto it = std::find_if(volumes.begin(), volumes.end(), [&](Volume* v) { return v->id == devNo; });
		Volume* v = it != volumes.end() ? *it : nullptr;
		if (!v) {
			v = new Volume();
			v->id = devNo;
			v->device = unescapeOctal(source);
			v->label = labelOf(v->device);
			volumes.push_back(v);
		}
		v->mounts.push_back(mountPoint);
	}
	return volumes;
}

// The volume whose id matches, or whose mount point is the longest prefix of the path; the others released.
static Volume* findVolume(const std::string& sId, const std::string& sPath)
{
	Volume* found = nullptr;
	size_t best = 0;
	for (Volume* v : readVolumes()) {
		bool match = !sId.empty() && v->id == sId;
		for (const std::string& m : v->mounts) {
			std::string dir = m == "/" ? m : m + "/";
			if (!sPath.empty() && (sPath + "/").compare(0, dir.size(), dir) == 0 && dir.size() > best) { best = dir.size(); match = true; }
		}
		if (match) { if (found) found->release(); found = v; }
		else v->release();
	}
	return found;
}

EXPORT int GARVENEX_FileSystemManagerIsVolumeID(const char16_t* sId)
{
	Volume* v = findVolume(toUtf8(U(sId)), "");
	if (v) v->release();
	return v != nullptr;
}

// Volumes of the local file system: for scheme "" or "file".
EXPORT StringEnum* GARVENEX_FileSystemManagerGetVolumeIDEnum(const char16_t* sScheme)
{
	StringEnum* e = new StringEnum();
	ustr scheme = lower(U(sScheme));
	for (Volume* v : readVolumes()) {
		if (scheme.empty() || scheme == u"file") e->m_items.push_back(fromUtf8(v->id));
		v->release();
	}
	return e;
}

EXPORT char16_t* GARVENEX_FileSystemGetNextVolumeID(StringEnum* e) { return e ? e->nextRaw() : nullptr; }

EXPORT Volume* GARVENEX_FileSystemManagerGetVolume(const char16_t* sId)
{
	return sId && *sId ? findVolume(toUtf8(U(sId)), "") : nullptr;
}

EXPORT Volume* GARVENEX_FileSystemManagerGetVolumeFromURI(const char16_t* sUri)
{
	std::string p = uriToPath(U(sUri));
	return p.empty() ? nullptr : findVolume("", p);
}

EXPORT char16_t* GARVENEX_FileSystemVolumeGetId(Volume* v) { return v ? dupW8(v->id) : nullptr; }
EXPORT char16_t* GARVENEX_FileSystemVolumeGetLabel(Volume* v) { return v ? dupW8(v->label) : nullptr; }
EXPORT char16_t* GARVENEX_FileSystemVolumeGetDeviceName(Volume* v) { return v ? dupW8(v->device) : nullptr; }
EXPORT int64_t GARVENEX_FileSystemVolumeGetFreeSpace(Volume* v) { return v ? freeSpace(v->mounts[0]) : 0; }

EXPORT StringEnum* GARVENEX_FileSystemVolumeGetMountURIEnum(Volume* v)
{
	if (!v) return nullptr;
	StringEnum* e = new StringEnum();
	for (const std::string& m : v->mounts) e->m_items.push_back(pathToUri(m));
	return e;
}

EXPORT char16_t* GARVENEX_FileSystemGetNextMountURI(StringEnum* e) { return e ? e->nextRaw() : nullptr; }

// A disk's serial number is the hardware's: none here.
EXPORT char16_t* GARVENEX_FileSystemVolumeGetPhysicalSerialNumber(Volume*, const char16_t*) { return nullptr; }
