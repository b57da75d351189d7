// Stands in for portal.dll's Youtube and Dailymotion clients and their servers: a video upload sends the file
// (ProgressUpload per chunk) and the server keeps it, with its title, description and tags, for the life of the portal.
#include "uploads.h"

// What the server keeps; Youtube hands it to the C# as a Video.
struct VideoRecord : IBase
{
	ustr m_sTitle, m_sDescription;
	std::vector<ustr> m_tags;
	std::string m_bytes;
};

struct VideoPortal : Portal
{
	std::vector<VideoRecord*> m_videos;             // one reference each

	using Portal::Portal;
	~VideoPortal() { for (auto p : m_videos) p->release(); }

	// A new reference to the stored video; NULL (error set) when the upload failed.
	VideoRecord* upload(const char16_t* sUri, const char16_t* sTitle, const char16_t* sDescription, std::vector<ustr> tags)
	{
		std::string bytes;
		if (!uploadFile(this, U(sUri), bytes)) return nullptr;
		VideoRecord* p = new VideoRecord;
		p->m_sTitle = U(sTitle);
		p->m_sDescription = U(sDescription);
		p->m_tags = std::move(tags);
		p->m_bytes.swap(bytes);
		std::lock_guard<std::mutex> lock(m_mutex);
		m_videos.push_back(p);
		p->addRef();
		return p;
	}
};

static bool s_bYoutube = (portalFactory(YOUTUBE) = [] { return (Portal*)new VideoPortal(YOUTUBE); }, true);
static bool s_bDailymotion = (portalFactory(DAILYMOTION) = [] { return (Portal*)new VideoPortal(DAILYMOTION); }, true);

static VideoPortal* video(Portal* p, PortalKind kind)
{
	portalClearError();
	return p && p->m_kind == kind ? dynamic_cast<VideoPortal*>(p) : nullptr;
}

EXPORT VideoRecord* PORTAL_Youtube_uploadVideo(Portal* p, const char16_t* sUri, const char16_t* sMessage, const char16_t* sDescription,
	const char16_t* const* ppTags, int nTagCount)
{
	VideoPortal* v = video(p, YOUTUBE);
	std::vector<ustr> tags;
	for (int i = 0; ppTags && i < nTagCount; i++) tags.push_back(U(ppTags[i]));
	return v ? v->upload(sUri, sMessage, sDescription, tags) : nullptr;
}

EXPORT int PORTAL_Dailymotion_uploadVideo(Portal* p, const char16_t* sUri, const char16_t* sMessage, const char16_t* sDescription)
{
	VideoPortal* v = video(p, DAILYMOTION);
	VideoRecord* pVideo = v ? v->upload(sUri, sMessage, sDescription, {}) : nullptr;
	if (pVideo) pVideo->release();
	return pVideo != nullptr;
}
