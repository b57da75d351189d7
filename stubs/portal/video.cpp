// Stands in for portal.dll's Youtube and Dailymotion clients and their servers: a video upload sends the file
// (ProgressUpload per chunk); Youtube answers a Video, of which the C# reads nothing.
#include "uploads.h"

// False (error set when the upload failed) unless the portal is of the kind and the file was sent.
static bool upload(Portal* p, PortalKind kind, const char16_t* sUri)
{
	portalClearError();
	std::string bytes;
	return p && p->m_kind == kind && uploadFile(p, U(sUri), bytes);
}

EXPORT IBase* PORTAL_Youtube_uploadVideo(Portal* p, const char16_t* sUri, const char16_t* sMessage, const char16_t* sDescription,
	const char16_t* const* ppTags, int nTagCount)
{
	return upload(p, YOUTUBE, sUri) ? new IBase : nullptr;
}

EXPORT int PORTAL_Dailymotion_uploadVideo(Portal* p, const char16_t* sUri, const char16_t* sMessage, const char16_t* sDescription)
{
	return upload(p, DAILYMOTION, sUri);
}
