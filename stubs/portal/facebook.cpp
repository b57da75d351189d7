// Stands in for portal.dll's Facebook client and the Facebook server (Graph API): albums of a profile ("me" by
// default), photo uploads (into the album given, else into "Timeline Photos"), and the feed: each upload adds a
// post of type "photo", newest first, served in pages of 25. Albums and photos: uploads.cpp.
#include "uploads.h"

#include <algorithm>

struct PostRecord : IBase
{
	ustr m_sId, m_sMessage, m_sName, m_sPicture, m_sLink, m_sCaption, m_sDescription, m_sIcon, m_sType;
	int64_t m_nCreated = 0, m_nUpdated = 0;
};

// GetPostsResult: the feed as it was when asked, newest first; m_nShown posts fetched so far.
struct PostsResult : ObjectEnum
{
	size_t m_nShown = 0;
};

static const size_t PAGE = 25;

struct FacebookPortal : AlbumPortal
{
	std::vector<PostRecord*> m_posts;               // one reference each, oldest first

	FacebookPortal() : AlbumPortal(FACEBOOK, u"facebook", u"Timeline Photos") {}
	~FacebookPortal() { for (auto p : m_posts) p->release(); }

	void uploaded(const AlbumRecord& album, const PhotoRecord& photo) override
	{
		PostRecord* p = new PostRecord;
		p->m_sId = album.profile + u"_" + photo.id;
		p->m_sMessage = photo.description;
		p->m_sName = album.name;
		p->m_sPicture = photoUri(album, photo);
		p->m_sLink = u"https://www.facebook.com/photo.php?fbid=" + photo.id;
		p->m_sCaption = photo.file;
		p->m_sDescription = u"A new photo in the album " + album.name;
		p->m_sIcon = fileIconUri(extensionOf(photo.file));
		p->m_sType = u"photo";
		p->m_nCreated = p->m_nUpdated = photo.time;
		m_posts.push_back(p);
	}
};

static bool s_bRegistered = (portalFactory(FACEBOOK) = [] { return (Portal*)new FacebookPortal; }, true);

static FacebookPortal* facebook(Portal* p)
{
	portalClearError();
	return dynamic_cast<FacebookPortal*>(p);
}

static ustr profileOr(const char16_t* sProfileId)
{
	return U(sProfileId).empty() ? u"me" : U(sProfileId);
}

EXPORT Item* PORTAL_Facebook_CreateAlbum(Portal* p, const char16_t* sName, const char16_t* sProfileId)
{
	FacebookPortal* f = facebook(p);
	return f ? f->createAlbum(U(sName), profileOr(sProfileId)) : nullptr;
}

EXPORT ObjectEnum* PORTAL_Facebook_GetAlbumList(Portal* p, const char16_t* sProfileId)
{
	FacebookPortal* f = facebook(p);
	return f ? f->albumList(profileOr(sProfileId)) : nullptr;
}

EXPORT Item* PORTAL_Facebook_UploadPhoto(Portal* p, const char16_t* sUri, const char16_t* sMessage, const char16_t* sAlbumId)
{
	FacebookPortal* f = facebook(p);
	return f ? f->uploadPhoto(U(sUri), u"", U(sMessage), U(sAlbumId)) : nullptr;
}

// ---- the feed ----

EXPORT PostsResult* PORTAL_Facebook_getPosts(Portal* p)
{
	FacebookPortal* f = facebook(p);
	if (!f || !checkLogin(f)) return nullptr;
	std::lock_guard<std::mutex> lock(f->m_mutex);
	PostsResult* pResult = new PostsResult;
	for (auto it = f->m_posts.rbegin(); it != f->m_posts.rend(); ++it) {
		(*it)->addRef();
		pResult->m_items.push_back(*it);
	}
	pResult->m_nShown = std::min(PAGE, pResult->m_items.size());
	return pResult;
}

// True when a page was added.
EXPORT int PORTAL_Facebook_GetPostsResult_fetchNextPage(PostsResult* p)
{
	if (!p || p->m_nShown == p->m_items.size()) return 0;
	p->m_nShown = std::min(p->m_nShown + PAGE, p->m_items.size());
	return 1;
}

EXPORT int PORTAL_Facebook_GetPostsResult_getPostCount(PostsResult* p) { return p ? (int)p->m_nShown : 0; }

EXPORT IBase* PORTAL_Facebook_GetPostsResult_getPost(PostsResult* p, int nIndex)
{
	if (!p || nIndex < 0 || nIndex >= (int)p->m_nShown) return nullptr;
	p->m_items[nIndex]->addRef();
	return p->m_items[nIndex];
}

// ---- posts ----

static char16_t* text(PostRecord* p, ustr PostRecord::*field) { return p ? dupW(p->*field) : nullptr; }

EXPORT char16_t* PORTAL_Post_GetId(PostRecord* p) { return text(p, &PostRecord::m_sId); }
EXPORT char16_t* PORTAL_Post_GetMessage(PostRecord* p) { return text(p, &PostRecord::m_sMessage); }
EXPORT int64_t PORTAL_Post_GetCreationTime(PostRecord* p) { return p ? p->m_nCreated : 0; }
EXPORT int64_t PORTAL_Post_GetUpdateTime(PostRecord* p) { return p ? p->m_nUpdated : 0; }
EXPORT int PORTAL_Facebook_FacebookPost_IsFacebookPost(PostRecord* p) { return p != nullptr; }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetName(PostRecord* p) { return text(p, &PostRecord::m_sName); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetPictureURI(PostRecord* p) { return text(p, &PostRecord::m_sPicture); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetLinkURI(PostRecord* p) { return text(p, &PostRecord::m_sLink); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetCaption(PostRecord* p) { return text(p, &PostRecord::m_sCaption); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetDescription(PostRecord* p) { return text(p, &PostRecord::m_sDescription); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetIconURI(PostRecord* p) { return text(p, &PostRecord::m_sIcon); }
EXPORT char16_t* PORTAL_Facebook_FacebookPost_GetType(PostRecord* p) { return text(p, &PostRecord::m_sType); }
