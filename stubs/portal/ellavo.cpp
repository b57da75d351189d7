// Stands in for portal.dll's Ellavo client (a form post, "AshFormPost") and the Ellavo server: an upload sends the
// file (ProgressUpload per chunk); the server counts the uploads of the portal and answers an HTTP response,
// status 200, whose body names the item and its size ("item: <n>\nname: <file name>\nsize: <bytes>\n").
#include "uploads.h"

struct HttpResponse : IBase
{
	int m_nStatus = 0;
	ustr m_sBody;
};

struct EllavoPortal : Portal
{
	int m_nItems = 0;                               // behind m_mutex

	EllavoPortal() : Portal(ELLAVO) {}
};

static bool s_bRegistered = (portalFactory(ELLAVO) = [] { return (Portal*)new EllavoPortal; }, true);

EXPORT HttpResponse* PORTAL_AshFormPost_uploadItem(Portal* p, const char16_t* sUri)
{
	portalClearError();
	EllavoPortal* e = dynamic_cast<EllavoPortal*>(p);
	std::string bytes;
	if (!e || !uploadFile(e, U(sUri), bytes)) return nullptr;
	HttpResponse* pResponse = new HttpResponse;
	std::lock_guard<std::mutex> lock(e->m_mutex);
	pResponse->m_nStatus = 200;
	pResponse->m_sBody = u"item: " + fromUtf8(std::to_string(++e->m_nItems)) + u"\nname: " + uriFilename(U(sUri))
		+ u"\nsize: " + fromUtf8(std::to_string(bytes.size())) + u"\n";
	return pResponse;
}

EXPORT char16_t* PORTAL_HttpResponse_getResponseAsString(HttpResponse* p) { return p ? dupW(p->m_sBody) : nullptr; }
EXPORT int PORTAL_HttpResponse_getHttpStatusCode(HttpResponse* p) { return p ? p->m_nStatus : 0; }
