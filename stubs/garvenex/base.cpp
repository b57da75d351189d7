// Stands in for garvenex.dll's base: object release, strings, enumerations, the last error and debug output.
#include "../common.h"

#include <cerrno>
#include <chrono>
#include <climits>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <unistd.h>

// ---- strings ----

ustr U(const char16_t* s)
{
	return s ? ustr(s) : ustr();
}

std::string toUtf8(const ustr& s)
{
	std::string out;
	for (size_t i = 0; i < s.size(); i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < s.size() && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80) out += (char)c;
		else if (c < 0x800) { out += (char)(0xC0 | (c >> 6)); out += (char)(0x80 | (c & 0x3F)); }
		else if (c < 0x10000) { out += (char)(0xE0 | (c >> 12)); out += (char)(0x80 | ((c >> 6) & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
		else { out += (char)(0xF0 | (c >> 18)); out += (char)(0x80 | ((c >> 12) & 0x3F)); out += (char)(0x80 | ((c >> 6) & 0x3F)); out += (char)(0x80 | (c & 0x3F)); }
	}
	return out;
}

ustr fromUtf8(const std::string& s)
{
	ustr out;
	for (size_t i = 0; i < s.size();) {
		unsigned char b = s[i];
		uint32_t c; int n;
		if (b < 0x80) { c = b; n = 0; }
		else if ((b & 0xE0) == 0xC0) { c = b & 0x1F; n = 1; }
		else if ((b & 0xF0) == 0xE0) { c = b & 0x0F; n = 2; }
		else { c = b & 0x07; n = 3; }
		i++;
		for (int k = 0; k < n && i < s.size(); k++, i++) c = (c << 6) | (s[i] & 0x3F);
		if (c >= 0x10000) { c -= 0x10000; out += (char16_t)(0xD800 + (c >> 10)); out += (char16_t)(0xDC00 + (c & 0x3FF)); }
		else out += (char16_t)c;
	}
	return out;
}

char16_t* dupW(const ustr& s)
{
	char16_t* p = (char16_t*)malloc((s.size() + 1) * sizeof(char16_t));
	memcpy(p, s.c_str(), (s.size() + 1) * sizeof(char16_t));
	return p;
}

char16_t* dupW8(const std::string& s)
{
	return dupW(fromUtf8(s));
}

ustr lower(const ustr& s)
{
	ustr out = s;
	for (char16_t& c : out) if (c >= 'A' && c <= 'Z') c += 'a' - 'A';
	return out;
}

bool startsWith(const ustr& s, const ustr& prefix)
{
	return s.compare(0, prefix.size(), prefix) == 0;
}

std::string tempDir()
{
	const char* s = getenv("TMPDIR");
	return (s && *s) ? s : "/tmp";
}

std::string home()
{
	const char* s = getenv("HOME");
	return (s && *s) ? s : "/";
}

// ---- processes ----

std::string processExe(int nPid)
{
	char buf[PATH_MAX];
	ssize_t n = readlink(("/proc/" + std::to_string(nPid) + "/exe").c_str(), buf, sizeof(buf) - 1);
	return n > 0 ? std::string(buf, n) : "";
}

std::string processName(int nPid)
{
	std::ifstream in("/proc/" + std::to_string(nPid) + "/comm");
	std::string s;
	std::getline(in, s);
	return s;
}

int64_t unixMillisNow()
{
	return std::chrono::duration_cast<std::chrono::milliseconds>(std::chrono::system_clock::now().time_since_epoch()).count();
}

// ---- the last error ----

static thread_local std::string t_sErrorType;
static thread_local ustr t_sErrorMessage;

void clearError()
{
	t_sErrorType.clear();
	t_sErrorMessage.clear();
}

void setError(const char* sType, const ustr& sMessage)
{
	t_sErrorType = sType;
	t_sErrorMessage = sMessage;
}

void setErrno(const std::string& sPath)
{
	const char* sType = (errno == ENOENT || errno == ENOTDIR) ? "FileNotFoundError"
		: (errno == EACCES || errno == EPERM || errno == EROFS) ? "FileAccessDeniedError" : "FileError";
	setError(sType, fromUtf8(sPath + ": " + strerror(errno)));
}

// ---- global instances ----

static std::mutex s_cleanupMutex;

// Built on first use, so that other files may register from their static initializers.
static std::vector<std::function<void()>>& cleanups()
{
	static std::vector<std::function<void()>> s_cleanups;
	return s_cleanups;
}

void registerCleanup(std::function<void()> fn)
{
	std::lock_guard<std::mutex> lock(s_cleanupMutex);
	cleanups().push_back(fn);
}

// ---- exports ----

EXPORT void GARVENEX_IBase_Release(IBase* p)
{
	if (p) p->release();
}

EXPORT void GARVENEX_freeWideString(char16_t* p)
{
	free(p);
}

EXPORT const char16_t* GARVENEX_getString(StringObject* p)
{
	return p ? p->m_sValue.c_str() : u"";
}

EXPORT int GARVENEX_EnumHasMore(IEnum* p)
{
	return p && p->hasMore() ? 1 : 0;
}

EXPORT char16_t* GARVENEX_GetLastErrorMessage()
{
	return t_sErrorType.empty() ? nullptr : dupW(t_sErrorMessage);
}

EXPORT char16_t* GARVENEX_GetLastErrorType()
{
	return t_sErrorType.empty() ? nullptr : dupW8(t_sErrorType);
}

EXPORT int GARVENEX_DEBUG_OutputDebugString(const char16_t* s)
{
	fprintf(stderr, "%s", toUtf8(U(s)).c_str());
	fflush(stderr);
	return 1;
}

EXPORT int GARVENEX_DEBUG_WriteLine(const char16_t* s)
{
	fprintf(stderr, "%s\n", toUtf8(U(s)).c_str());
	fflush(stderr);
	return 1;
}

EXPORT void GARVENEX_CleanupGlobalInstances()
{
	std::vector<std::function<void()>> cleanups;
	{
		std::lock_guard<std::mutex> lock(s_cleanupMutex);
		cleanups = ::cleanups();
	}
	for (auto& fn : cleanups) fn();
}
