// Stands in for portal.dll's PortalManager and Portal base: the seven portals, params, the sign-in (whose servers
// are not reachable: the rules of each portal's sign-in are checked here), callbacks, the last error, and the
// transfer of the stand-in servers' answers (ProgressDownload per chunk, cached until ClearCache).
#include "portal.h"

#include <chrono>
#include <dirent.h>
#include <dlfcn.h>
#include <sys/stat.h>

static const char* const NAMES[PORTAL_KINDS] = { "FreeDB", "Discogs", "Facebook", "Picasa", "Ellavo", "Youtube", "Dailymotion" };
static const char* const URIS[PORTAL_KINDS] = { "http://www.freedb.org/", "https://www.discogs.com/", "https://www.facebook.com/",
	"https://picasaweb.google.com/", "https://www.ellavo.com/", "https://www.youtube.com/", "https://www.dailymotion.com/" };
static const char* const ERRORS[] = { "PORTAL_NOERROR", "INTERNAL", "CREATING_PORTAL", "LOGIN_FAILED", "OAUTH_DEVELOPERKEY_MISSING",
	"OAUTH_CALLBACK_URL_MISSING", "OAUTH_REQUEST_FAILED", "OAUTH_AUTHORIZE_FAILED", "REQUEST_FAILED" };

// ---- the last error ----

static thread_local PortalError t_error = PORTAL_NOERROR;
static thread_local ustr t_sErrorMessage;

void portalClearError()
{
	t_error = PORTAL_NOERROR;
	t_sErrorMessage.clear();
}

void portalSetError(PortalError code, const ustr& sMessage)
{
	t_error = code;
	t_sErrorMessage = sMessage;
}

EXPORT int PORTAL_GetLastErrorCode() { return t_error; }
EXPORT char16_t* PORTAL_GetLastErrorMessage() { return t_error ? dupW(t_sErrorMessage) : nullptr; }
EXPORT char16_t* PORTAL_GetLastErrorType() { return t_error ? dupW8(ERRORS[t_error]) : nullptr; }

// ---- files ----

std::string defaultDataDir()
{
	Dl_info info;
	if (!dladdr((void*)&defaultDataDir, &info) || !info.dli_fname) return "portal-data/";
	std::string s = info.dli_fname;
	return s.substr(0, s.rfind('/') + 1) + "portal-data/";
}

// ---- the Portal base ----

ustr Portal::name() const { return fromUtf8(NAMES[m_kind]); }
ustr Portal::uri() const { return fromUtf8(URIS[m_kind]); }

ustr Portal::param(int nName, const ustr& sDefault)
{
	std::lock_guard<std::mutex> lock(m_mutex);
	auto it = m_params.find(nName);
	return it == m_params.end() ? sDefault : it->second;
}

bool Portal::login()
{
	if (!status(u"Connecting to " + name())) return false;
	PortalError error = PORTAL_NOERROR;
	const char* sMessage = "";
	if (m_kind == ELLAVO) {
		if (param(ParamLoginUsername).empty() || param(ParamLoginPassword).empty()) { error = LOGIN_FAILED; sMessage = "a user name and a password are needed"; }
	}
	else if (m_kind != FREEDB && m_kind != DISCOGS) {   // the OAuth portals
		if (param(ParamOAuthClientID).empty()) { error = OAUTH_DEVELOPERKEY_MISSING; sMessage = "ParamOAuthClientID is not set"; }
		else if (param(ParamOAuthParamCallbackURL).empty()) { error = OAUTH_CALLBACK_URL_MISSING; sMessage = "ParamOAuthParamCallbackURL is not set"; }
	}
	if (error) {
		portalSetError(error, name() + u": " + fromUtf8(sMessage));
		return false;
	}
	ustr sUser = param(ParamLoginUsername);
	if (!status(u"Signed in to " + name() + (sUser.empty() ? u"" : u" as " + sUser))) return false;
	std::lock_guard<std::mutex> lock(m_mutex);
	m_bLoggedIn = true;
	return true;
}

void Portal::clearCache()
{
	std::lock_guard<std::mutex> lock(m_mutex);
	m_cache.clear();
}

bool Portal::notify(CallbackData& data)
{
	PortalCallbackFunc pCallback;
	void* pUserData;
	{
		std::lock_guard<std::mutex> lock(m_mutex);
		pCallback = m_pCallback;
		pUserData = m_pUserData;
	}
	if (!pCallback || pCallback(pUserData, &data) == 0) return true;
	portalSetError(REQUEST_FAILED, name() + u": cancelled by the callback");
	return false;
}

bool Portal::status(const ustr& sMessage)
{
	CallbackData data;
	data.m_sMessage = sMessage;
	return notify(data);
}

bool Portal::transfer(CallbackType type, int64_t nTotal)
{
	const int64_t CHUNK = 1024;
	auto start = std::chrono::steady_clock::now();
	CallbackData data;
	data.m_nType = type;
	data.m_nTotal = nTotal;
	do {
		data.m_nCurrent += std::min(CHUNK, nTotal - data.m_nCurrent);
		int64_t us = std::chrono::duration_cast<std::chrono::microseconds>(std::chrono::steady_clock::now() - start).count();
		data.m_nSpeed = data.m_nCurrent * 1000000 / std::max<int64_t>(us, 1);
		if (!notify(data)) return false;
	} while (data.m_nCurrent < nTotal);
	return true;
}

std::string Portal::dataDir()
{
	std::string sPath = uriToPath(param(ParamLoginHostURI));
	if (sPath.empty()) return defaultDataDir();
	return sPath.back() == '/' ? sPath : sPath + "/";
}

bool Portal::fetch(const std::string& sRequest, const std::function<bool(const std::string&, std::string&)>& server, std::string& answer)
{
	std::string sDir = dataDir(), sKey = sDir + "\n" + sRequest;
	{
		std::lock_guard<std::mutex> lock(m_mutex);
		auto it = m_cache.find(sKey);
		if (it != m_cache.end()) { answer = it->second; return true; }
	}
	answer.clear();
	if (!server(sDir, answer) || !transfer(ProgressDownload, answer.size())) return false;
	std::lock_guard<std::mutex> lock(m_mutex);
	m_cache[sKey] = answer;
	return true;
}

std::function<Portal*()>& portalFactory(PortalKind kind)
{
	static std::function<Portal*()> s_factories[PORTAL_KINDS];
	return s_factories[kind];
}

// ---- PortalManager ----

static std::mutex s_mutex;
static std::string s_sLanguagePath;
static ustr s_sLanguage, s_sProductNumber;

static Portal* createPortal(int nKind, const ustr& sWhat)
{
	if (nKind < 0 || nKind >= PORTAL_KINDS) {
		portalSetError(CREATING_PORTAL, u"no portal " + sWhat);
		return nullptr;
	}
	auto& factory = portalFactory((PortalKind)nKind);
	return factory ? factory() : new Portal((PortalKind)nKind);
}

EXPORT int PORTAL_Init() { return 1; }
EXPORT int PORTAL_GetPortalCount() { return PORTAL_KINDS; }

EXPORT Portal* PORTAL_CreatePortal(int nIndex)
{
	portalClearError();
	return createPortal(nIndex, u"at index " + fromUtf8(std::to_string(nIndex)));
}

EXPORT Portal* PORTAL_CreatePortalByName(const char16_t* sName)
{
	portalClearError();
	int n = 0;
	while (n < PORTAL_KINDS && lower(fromUtf8(NAMES[n])) != lower(U(sName))) n++;
	return createPortal(n, u"named " + U(sName));
}

// By the host of the portal's URI (case-insensitive).
EXPORT Portal* PORTAL_CreatePortalByURI(const char16_t* sUri)
{
	portalClearError();
	UriParts uri, own;
	int n = 0;
	if (uri.parse(U(sUri)) && uri.hasAuthority)
		while (n < PORTAL_KINDS && !(own.parse(fromUtf8(URIS[n])) && lower(own.host) == lower(uri.host))) n++;
	else n = PORTAL_KINDS;
	return createPortal(n, u"at " + U(sUri));
}

EXPORT int PORTAL_SetLanguagePath(const char16_t* sUri)
{
	portalClearError();
	std::string sPath = uriToPath(U(sUri));
	if (sPath.empty()) sPath = toUtf8(U(sUri));
	struct stat st;
	if (sPath.empty() || stat(sPath.c_str(), &st) != 0 || !S_ISDIR(st.st_mode)) {
		portalSetError(INTERNAL, u"no language folder " + U(sUri));
		return 0;
	}
	std::lock_guard<std::mutex> lock(s_mutex);
	s_sLanguagePath = sPath;
	return 1;
}

// True when the language folder holds <id>.* (case-insensitive).
EXPORT int PORTAL_SetLanguage(const char16_t* sLanguageID)
{
	portalClearError();
	std::lock_guard<std::mutex> lock(s_mutex);
	ustr sPrefix = lower(U(sLanguageID)) + u".";
	DIR* pDir = U(sLanguageID).empty() ? nullptr : opendir(s_sLanguagePath.c_str());
	bool bFound = false;
	while (struct dirent* e = pDir ? readdir(pDir) : nullptr)
		if (startsWith(lower(fromUtf8(e->d_name)), sPrefix)) bFound = true;
	if (pDir) closedir(pDir);
	if (!bFound) {
		portalSetError(INTERNAL, u"no language " + U(sLanguageID) + u" in " + fromUtf8(s_sLanguagePath));
		return 0;
	}
	s_sLanguage = U(sLanguageID);
	return 1;
}

EXPORT void PORTAL_SetProductNumber(const char16_t* sProductNumber)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	s_sProductNumber = U(sProductNumber);
}

static int isKind(Portal* p, PortalKind kind) { return p && p->m_kind == kind; }
EXPORT int PORTAL_FreeDB_isFreeDBPortal(Portal* p) { return isKind(p, FREEDB); }
EXPORT int PORTAL_Discogs_isDiscogsPortal(Portal* p) { return isKind(p, DISCOGS); }
EXPORT int PORTAL_Facebook_isFacebookPortal(Portal* p) { return isKind(p, FACEBOOK); }
EXPORT int PORTAL_Picasa_isPicasaPortal(Portal* p) { return isKind(p, PICASA); }
EXPORT int PORTAL_ElriNex_isElriNexPortal(Portal* p) { return isKind(p, ELLAVO); }
EXPORT int PORTAL_Youtube_isYoutubePostPortal(Portal* p) { return isKind(p, YOUTUBE); }
EXPORT int PORTAL_Dailymotion_isDailymotionPortal(Portal* p) { return isKind(p, DAILYMOTION); }

// ---- Portal ----

EXPORT char16_t* PORTAL_PortalGetName(Portal* p) { return p ? dupW(p->name()) : nullptr; }
EXPORT char16_t* PORTAL_PortalGetURI(Portal* p) { return p ? dupW(p->uri()) : nullptr; }

EXPORT int PORTAL_PortalClearCache(Portal* p)
{
	if (!p) return 0;
	p->clearCache();
	return 1;
}

// A NULL value removes the param.
EXPORT int PORTAL_PortalSetParam(Portal* p, int nName, const char16_t* sValue)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	if (sValue) p->m_params[nName] = sValue;
	else p->m_params.erase(nName);
	return 1;
}

EXPORT char16_t* PORTAL_PortalGetParam(Portal* p, int nName, const char16_t* sDefault)
{
	if (!p) return nullptr;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	auto it = p->m_params.find(nName);
	return it != p->m_params.end() ? dupW(it->second) : sDefault ? dupW(sDefault) : nullptr;
}

// The parent window is not used: the stand-in sign-in shows no dialog.
EXPORT int PORTAL_PortalLogin(Portal* p, void*)
{
	portalClearError();
	return p && p->login();
}

EXPORT IFileSystem* PORTAL_PortalCreateFileSystem(Portal* p)
{
	portalClearError();
	return p ? p->createFileSystem() : nullptr;
}

EXPORT int PORTAL_PortalSetCallback(Portal* p, PortalCallbackFunc pCallback, void* pUserData)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	p->m_pCallback = pCallback;
	p->m_pUserData = pUserData;
	return 1;
}

// ---- CallbackData ----

EXPORT int PORTAL_CallbackDataGetType(CallbackData* p) { return p ? p->m_nType : 0; }
EXPORT char16_t* PORTAL_CallbackDataGetMessage(CallbackData* p) { return p ? dupW(p->m_sMessage) : nullptr; }
EXPORT int64_t PORTAL_CallbackDataGetTotalBytes(CallbackData* p) { return p ? p->m_nTotal : 0; }
EXPORT int64_t PORTAL_CallbackDataGetCurrentBytes(CallbackData* p) { return p ? p->m_nCurrent : 0; }
EXPORT int64_t PORTAL_CallbackDataGetCurrentSpeed(CallbackData* p) { return p ? p->m_nSpeed : 0; }
