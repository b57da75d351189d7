// stubs/portal/portal.h: what the stand-in portals share: the Portal base (params, sign-in, callbacks, the
// answers of the stand-in servers), the portal last error and the catalogue folder.
// A portal file adds its portal's behaviour by registering a factory for its kind (see portalFactory).
#pragma once

#include "../common.h"

#include <map>

// Types.ERROR_TYPE
enum PortalError { PORTAL_NOERROR, INTERNAL, CREATING_PORTAL, LOGIN_FAILED, OAUTH_DEVELOPERKEY_MISSING,
	OAUTH_CALLBACK_URL_MISSING, OAUTH_REQUEST_FAILED, OAUTH_AUTHORIZE_FAILED, REQUEST_FAILED };

// Types.Param
enum PortalParam { ParamLoginUsername = 0, ParamLoginPassword = 1, ParamLoginHostURI = 2, ParamOAuthClientID = 100,
	ParamOAuthParamCallbackURL = 102 };

// The seven portals, in PortalManager's order.
enum PortalKind { FREEDB, DISCOGS, FACEBOOK, PICASA, ELLAVO, YOUTUBE, DAILYMOTION, PORTAL_KINDS };

// CallbackData.CallbackType
enum CallbackType { StatusText = 0, ProgressDownload = 1, ProgressUpload = 2 };

// The portal's per-thread last error (PortalManager.LastErrorCode/Message/Type).
void portalClearError();
void portalSetError(PortalError code, const ustr& sMessage);

// What the C# callback reads (CallbackData, not owned by the C#).
struct CallbackData : IBase
{
	int m_nType = StatusText;
	ustr m_sMessage;
	int64_t m_nTotal = 0, m_nCurrent = 0, m_nSpeed = 0;
};

// Types.PORTAL_CallbackFunc: 0 goes on, anything else cancels.
typedef int (*PortalCallbackFunc)(void* pUserData, CallbackData* pData);

struct Portal : IBase
{
	PortalKind m_kind;
	std::mutex m_mutex;
	std::map<int, ustr> m_params;
	std::map<std::string, std::string> m_cache;     // the servers' answers, by request
	PortalCallbackFunc m_pCallback = nullptr;
	void* m_pUserData = nullptr;
	bool m_bLoggedIn = false;

	explicit Portal(PortalKind kind) : m_kind(kind) {}
	ustr name() const;
	ustr uri() const;
	ustr param(int nName, const ustr& sDefault = ustr());
	virtual bool login();                           // the sign-in rules of the portal's kind
	virtual IFileSystem* createFileSystem() { return nullptr; }
	virtual void clearCache();

	// Calls the C# callback; false (REQUEST_FAILED set) when a handler cancelled.
	bool notify(CallbackData& data);
	bool status(const ustr& sMessage);
	// Reports a transfer of nTotal bytes chunk by chunk (ProgressDownload or ProgressUpload).
	bool transfer(CallbackType type, int64_t nTotal);
	// The catalogue folder of this portal's stand-in server (ending in '/').
	std::string dataDir();
	// The answer of the stand-in server (given the catalogue folder) to a request, read with ProgressDownload and
	// cached until ClearCache; false (error set) when cancelled or when the server fails (it sets the error).
	bool fetch(const std::string& sRequest, const std::function<bool(const std::string&, std::string&)>& server, std::string& answer);
};

// The factory of a kind: by default a plain Portal; a portal file may replace it at load time:
//   static bool s_bRegistered = (portalFactory(FACEBOOK) = [] { return (Portal*)new FacebookPortal; }, true);
std::function<Portal*()>& portalFactory(PortalKind kind);

// The folder `portal-data/` beside libportal.so (ending in '/').
std::string defaultDataDir();
