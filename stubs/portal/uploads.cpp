// Stands in for portal.dll's uploads and the album services' servers: a local file is read and sent with
// ProgressUpload; the servers of Facebook and Picasa keep albums and photos (their bytes included) for the life
// of the portal; Album, Photo and AlbumList objects; the portals' file systems of albums (folders) and photos (files).
#include "uploads.h"

#include <algorithm>

bool checkLogin(Portal* p)
{
	std::lock_guard<std::mutex> lock(p->m_mutex);
	if (p->m_bLoggedIn) return true;
	portalSetError(LOGIN_FAILED, p->name() + u": not signed in (Login first)");
	return false;
}

bool uploadFile(Portal* p, const ustr& sUri, std::string& bytes)
{
	if (!checkLogin(p)) return false;
	if (!readFile(uriToPath(sUri), bytes)) {
		portalSetError(REQUEST_FAILED, p->name() + u": no file " + sUri);
		return false;
	}
	return p->transfer(ProgressUpload, bytes.size());
}

int64_t garvenexNow() { return garvenexTimeFromUnixMillis(unixMillisNow()); }

static Item* newItem(const ustr& sId, const ustr& sName, int64_t nCreated, int64_t nModified)
{
	Item* p = new Item;
	p->m_sId = sId;
	p->m_sName = sName;
	p->m_nCreated = nCreated;
	p->m_nModified = nModified;
	return p;
}

// sStem + sExt, or "sStem (2)sExt", ... when taken.
static ustr uniqueName(const ustr& sStem, const ustr& sExt, const std::function<bool(const ustr&)>& taken)
{
	ustr s = sStem + sExt;
	for (int n = 2; taken(s); n++) s = sStem + u" (" + fromUtf8(std::to_string(n)) + u")" + sExt;
	return s;
}

// ---- the server ----

AlbumRecord* AlbumPortal::findAlbum(const ustr& sId)
{
	for (auto& a : m_albums)
		if (a.id == sId) return &a;
	return nullptr;
}

AlbumRecord& AlbumPortal::addAlbum(const ustr& sName, const ustr& sProfile)
{
	AlbumRecord a;
	a.id = fromUtf8(std::to_string(++m_nLastId));
	a.name = uniqueName(sName, u"", [&](const ustr& s) {
		return std::any_of(m_albums.begin(), m_albums.end(), [&](const AlbumRecord& b) { return b.profile == sProfile && b.name == s; });
	});
	a.profile = sProfile;
	a.created = a.modified = garvenexNow();
	m_albums.push_back(a);
	return m_albums.back();
}

Item* AlbumPortal::createAlbum(const ustr& sName, const ustr& sProfile)
{
	if (!checkLogin(this)) return nullptr;
	if (sName.empty()) {
		portalSetError(REQUEST_FAILED, name() + u": an album needs a name");
		return nullptr;
	}
	std::lock_guard<std::mutex> lock(m_mutex);
	AlbumRecord& a = addAlbum(sName, sProfile);
	return newItem(a.id, a.name, a.created, a.modified);
}

ObjectEnum* AlbumPortal::albumList(const ustr& sProfile)
{
	if (!checkLogin(this)) return nullptr;
	std::lock_guard<std::mutex> lock(m_mutex);
	ObjectEnum* pList = new ObjectEnum;
	for (auto& a : m_albums)
		if (a.profile == sProfile) pList->m_items.push_back(newItem(a.id, a.name, a.created, a.modified));
	return pList;
}

Item* AlbumPortal::uploadPhoto(const ustr& sUri, const ustr& sName, const ustr& sDescription, const ustr& sAlbumId)
{
	if (!checkLogin(this)) return nullptr;
	{
		std::lock_guard<std::mutex> lock(m_mutex);
		if (!sAlbumId.empty() && !findAlbum(sAlbumId)) {
			portalSetError(REQUEST_FAILED, name() + u": no album " + sAlbumId);
			return nullptr;
		}
	}
	std::string bytes;
	if (!uploadFile(this, sUri, bytes)) return nullptr;
	std::lock_guard<std::mutex> lock(m_mutex);
	if (sAlbumId.empty() && !findAlbum(m_sDefaultAlbumId)) m_sDefaultAlbumId = addAlbum(m_sDefaultAlbum, u"me").id;
	AlbumRecord* pAlbum = findAlbum(sAlbumId.empty() ? m_sDefaultAlbumId : sAlbumId);
	PhotoRecord photo;
	photo.id = fromUtf8(std::to_string(++m_nLastId));
	photo.file = uriFilename(sUri);
	ustr sBase = sName.empty() ? photo.file : sName, sExt = extensionOf(sBase);
	photo.name = uniqueName(sBase.substr(0, sBase.size() - sExt.size()), sExt, [&](const ustr& s) {
		return std::any_of(m_photos.begin(), m_photos.end(), [&](const PhotoRecord& q) { return q.albumId == pAlbum->id && q.name == s; });
	});
	photo.description = sDescription;
	photo.albumId = pAlbum->id;
	photo.time = pAlbum->modified = garvenexNow();
	photo.bytes.swap(bytes);
	m_photos.push_back(std::move(photo));
	uploaded(*pAlbum, m_photos.back());
	return newItem(m_photos.back().id, m_photos.back().name, m_photos.back().time, m_photos.back().time);
}

ustr AlbumPortal::albumUri(const AlbumRecord& album)
{
	return m_sScheme + u"://" + uriEscape(album.profile, "") + u"/" + uriEscape(album.name, SEGMENT_KEEP) + u"/";
}

// ---- the file system: <scheme>://<profile>/ (a root per profile, "me" always), albums, photos ----

struct AlbumFileSystem : IFileSystem
{
	struct Entry
	{
		FileInfo info;
		ustr parent;                                // "" for a root
		size_t photo = SIZE_MAX;                    // index in m_photos
	};

	AlbumPortal* m_pPortal;                         // one reference

	explicit AlbumFileSystem(AlbumPortal* p) : m_pPortal(p) { p->addRef(); }
	~AlbumFileSystem() { m_pPortal->release(); }

	static Entry entry(const ustr& sUri, const ustr& sName, int nType, int64_t nCreated, int64_t nModified, const ustr& sParent)
	{
		Entry e;
		e.info.uri = sUri;
		e.info.name = sName;
		e.info.type = nType;
		e.info.createdMicros = nCreated * 1000;
		e.info.modifiedMicros = nModified * 1000;
		e.parent = sParent;
		return e;
	}

	ustr root(const ustr& sProfile) { return m_pPortal->m_sScheme + u"://" + uriEscape(sProfile, "") + u"/"; }

	// Called with the portal's mutex held.
	std::vector<Entry> entries()
	{
		std::vector<Entry> all;
		std::vector<ustr> profiles = { u"me" };
		for (auto& a : m_pPortal->m_albums)
			if (std::find(profiles.begin(), profiles.end(), a.profile) == profiles.end()) profiles.push_back(a.profile);
		for (auto& sProfile : profiles) all.push_back(entry(root(sProfile), sProfile, 2, 0, 0, u""));
		for (auto& a : m_pPortal->m_albums) all.push_back(entry(m_pPortal->albumUri(a), a.name, 2, a.created, a.modified, root(a.profile)));
		for (size_t i = 0; i < m_pPortal->m_photos.size(); i++) {
			PhotoRecord& photo = m_pPortal->m_photos[i];
			AlbumRecord& a = *m_pPortal->findAlbum(photo.albumId);
			all.push_back(entry(m_pPortal->photoUri(a, photo), photo.name, 1, photo.time, photo.time, m_pPortal->albumUri(a)));
			all.back().photo = i;
		}
		return all;
	}

	std::vector<ustr> rootUris() override
	{
		std::lock_guard<std::mutex> lock(m_pPortal->m_mutex);
		std::vector<ustr> roots;
		for (auto& e : entries())
			if (e.parent.empty()) roots.push_back(e.info.uri);
		return roots;
	}

	// A folder may be named without its trailing '/'. Called with the portal's mutex held.
	bool find(const ustr& sUri, Entry& found)
	{
		for (auto& e : entries())
			if (e.info.uri == sUri || (e.info.type == 2 && e.info.uri == sUri + u"/")) { found = e; return true; }
		setError("FileNotFoundError", sUri + u" does not exist");
		return false;
	}

	bool stat(const ustr& sUri, FileInfo& info) override
	{
		std::lock_guard<std::mutex> lock(m_pPortal->m_mutex);
		Entry e;
		if (!find(sUri, e)) return false;
		info = e.info;
		return true;
	}

	bool list(const ustr& sFolderUri, std::vector<FileInfo>& items) override
	{
		std::lock_guard<std::mutex> lock(m_pPortal->m_mutex);
		for (auto& e : entries())
			if (e.parent == sFolderUri) items.push_back(e.info);
		return true;
	}

	bool read(const ustr& sUri, std::string& bytes) override
	{
		std::lock_guard<std::mutex> lock(m_pPortal->m_mutex);
		Entry e;
		if (!find(sUri, e)) return false;
		if (e.photo == SIZE_MAX) {
			setError("FileError", sUri + u" is a folder");
			return false;
		}
		bytes = m_pPortal->m_photos[e.photo].bytes;
		return true;
	}
};

IFileSystem* AlbumPortal::createFileSystem()
{
	return new AlbumFileSystem(this);
}

// ---- Album, Photo, AlbumList ----

EXPORT char16_t* PORTAL_AlbumGetId(Item* p) { return p ? dupW(p->m_sId) : nullptr; }
EXPORT char16_t* PORTAL_AlbumGetName(Item* p) { return p ? dupW(p->m_sName) : nullptr; }
EXPORT int64_t PORTAL_AlbumGetCreatedTime(Item* p) { return p ? p->m_nCreated : 0; }
EXPORT int64_t PORTAL_AlbumGetModifiedTime(Item* p) { return p ? p->m_nModified : 0; }
EXPORT char16_t* PORTAL_PhotoGetId(Item* p) { return PORTAL_AlbumGetId(p); }
EXPORT char16_t* PORTAL_PhotoGetName(Item* p) { return PORTAL_AlbumGetName(p); }
EXPORT int64_t PORTAL_PhotoGetCreatedTime(Item* p) { return PORTAL_AlbumGetCreatedTime(p); }
EXPORT int64_t PORTAL_PhotoGetModifiedTime(Item* p) { return PORTAL_AlbumGetModifiedTime(p); }

EXPORT int PORTAL_ListGetCount(ObjectEnum* p) { return p ? (int)p->m_items.size() : 0; }

EXPORT IBase* PORTAL_ListGetAt(ObjectEnum* p, int nIndex)
{
	if (!p || nIndex < 0 || nIndex >= (int)p->m_items.size()) return nullptr;
	p->m_items[nIndex]->addRef();
	return p->m_items[nIndex];
}
