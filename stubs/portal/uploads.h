// stubs/portal/uploads.h: what the uploading portals share: the upload of a local file to a stand-in server (sign-in,
// the file, ProgressUpload), and the album portals (Facebook, Picasa) whose servers keep albums and photos for the
// life of the portal, with the album and photo objects handed to the C#.
#pragma once

#include "portal.h"

// False, with LOGIN_FAILED set, before a Login.
bool checkLogin(Portal* p);
// Reads the file at a file URI and sends it (ProgressUpload per chunk); false (error set) before Login
// (LOGIN_FAILED), for a missing file or when a callback cancels (REQUEST_FAILED).
bool uploadFile(Portal* p, const ustr& sUri, std::string& bytes);
int64_t garvenexNow();

// An album or photo as the C# reads it (PORTAL_Album*, PORTAL_Photo*): a copy of the server's record.
struct Item : IBase
{
	ustr m_sId, m_sName;
	int64_t m_nCreated = 0, m_nModified = 0;       // garvenex time
};

struct PhotoRecord
{
	ustr id, name, description, albumId, file;      // file: the uploaded file's name
	int64_t time = 0;
	std::string bytes;
};

struct AlbumRecord
{
	ustr id, name, profile;
	int64_t created = 0, modified = 0;
};

// The server of an album portal. Names are unique within their folder (a repeated one gets " (2)", ...),
// so that the file system `<scheme>://<profile>/<album>/<photo name>` reaches every photo.
struct AlbumPortal : Portal
{
	ustr m_sScheme, m_sDefaultAlbum, m_sDefaultAlbumId;   // the album of uploads given no album id, made on demand
	std::vector<AlbumRecord> m_albums;              // behind m_mutex
	std::vector<PhotoRecord> m_photos;
	int m_nLastId = 0;

	AlbumPortal(PortalKind kind, const ustr& sScheme, const ustr& sDefaultAlbum) : Portal(kind), m_sScheme(sScheme), m_sDefaultAlbum(sDefaultAlbum) {}
	Item* createAlbum(const ustr& sName, const ustr& sProfile);
	ObjectEnum* albumList(const ustr& sProfile);   // the profile's albums in the order made, as Items
	// sName empty: the file's name.
	Item* uploadPhoto(const ustr& sUri, const ustr& sName, const ustr& sDescription, const ustr& sAlbumId);
	IFileSystem* createFileSystem() override;
	ustr albumUri(const AlbumRecord& album);
	ustr photoUri(const AlbumRecord& album, const PhotoRecord& photo) { return albumUri(album) + uriEscape(photo.name, SEGMENT_KEEP); }
	static constexpr const char* SEGMENT_KEEP = "!$&'()*+,;=:@";
	// Called under m_mutex when a photo was stored.
	virtual void uploaded(const AlbumRecord&, const PhotoRecord&) {}

	AlbumRecord* findAlbum(const ustr& sId);
	AlbumRecord& addAlbum(const ustr& sName, const ustr& sProfile);
};
