// Stands in for garvenex.dll's system facts (Garvenex.System, the older GarvenexSystem handle API) and its
// TimeManager: uname, the processor count, the XDG user folders, /proc/self/exe, the clocks. The power
// host of SetThreadExecutionState is a stand-in: the state is kept and answered 1.
#include "../common.h"

#include <chrono>
#include <ctime>
#include <fstream>
#include <sys/utsname.h>
#include <unistd.h>

struct SystemHandle : IStatic {};
static SystemHandle s_system;
static std::atomic<int> s_nExecutionState{0};
static const bool s_bCleanupRegistered = (registerCleanup([] { s_nExecutionState = 0; }), true);   // Utils.CleanupGlobalInstances

// An XDG user folder: from ~/.config/user-dirs.dirs (XDG_<NAME>_DIR="$HOME/..."), else ~/<fallback>.
std::string xdgUserDir(const std::string& sName, const std::string& sFallback)
{
	const char* sConfig = getenv("XDG_CONFIG_HOME");
	std::ifstream in(((sConfig && *sConfig) ? std::string(sConfig) : home() + "/.config") + "/user-dirs.dirs");
	std::string sLine, sKey = "XDG_" + sName + "_DIR=\"";
	while (std::getline(in, sLine)) {
		if (sLine.compare(0, sKey.size(), sKey) != 0 || sLine.size() < sKey.size() + 1) continue;
		std::string s = sLine.substr(sKey.size(), sLine.size() - sKey.size() - 1);
		if (s.compare(0, 5, "$HOME") == 0) s = home() + s.substr(5);
		return s;
	}
	return home() + "/" + sFallback;
}

static char16_t* folderUri(const std::string& sPath)
{
	return dupW(pathToUri(sPath.back() == '/' ? sPath : sPath + "/"));
}

EXPORT char16_t* GARVENEX_ISYSTEM_GetOSDescription()
{
	struct utsname u;
	if (uname(&u) != 0) return dupW8("Linux");
	return dupW8(std::string(u.sysname) + " " + u.release + " " + u.version + " " + u.machine);
}

EXPORT int GARVENEX_ISYSTEM_GetProcessorCount()
{
	long n = sysconf(_SC_NPROCESSORS_ONLN);
	return n > 0 ? (int)n : 1;
}

EXPORT char16_t* GARVENEX_ISYSTEM_getUserFilesFolder(int nType)
{
	switch (nType) {
	case 0: return folderUri(home());
	case 1: return folderUri(xdgUserDir("MUSIC", "Music"));
	case 2: return folderUri(xdgUserDir("VIDEOS", "Videos"));
	case 3: return folderUri(xdgUserDir("PICTURES", "Pictures"));
	case 4: return folderUri(xdgUserDir("DOCUMENTS", "Documents"));
	case 5: return folderUri(home() + "/.config/autostart");
	case 6: return folderUri("/usr/share/pictures");
	case 7: return folderUri("/usr/share/videos");
	case 8: return folderUri("/usr/share/music");
	case 9: return folderUri(home());
	default: return nullptr;   // Network, unknown kinds
	}
}

EXPORT char16_t* GARVENEX_ISYSTEM_getOSFolder()
{
	return dupW(u"file:///");
}

EXPORT char16_t* GARVENEX_ISYSTEM_getMainExecutableFile()
{
	std::string s = processExe(getpid());
	return s.empty() ? nullptr : dupW(pathToUri(s));
}

EXPORT int GARVENEX_ISYSTEM_isWinXP()
{
	return 0;
}

EXPORT int GARVENEX_ISYSTEM_SetThreadExecutionState(int nState)
{
	s_nExecutionState = nState;
	return 1;
}

// ---- the older handle API (GarvenexSystem): GetOSDescription and GetProcessorCount above ignore the handle ----

EXPORT IBase* GARVENEX_getISystem()
{
	return &s_system;
}

EXPORT void GARVENEX_ISYSTEM_Release(IBase* p)
{
	if (p) p->release();
}

// ---- TimeManager ----

static int64_t monotonicMicros()
{
	return std::chrono::duration_cast<std::chrono::microseconds>(std::chrono::steady_clock::now().time_since_epoch()).count();
}

static int64_t unixMicrosNow()
{
	return std::chrono::duration_cast<std::chrono::microseconds>(std::chrono::system_clock::now().time_since_epoch()).count();
}

EXPORT int64_t GARVENEX_TimeManager_getTimeMillis() { return monotonicMicros() / 1000; }
EXPORT int64_t GARVENEX_TimeManager_getTimeMicros() { return monotonicMicros(); }
EXPORT int64_t GARVENEX_TimeManager_getTime1970Micros() { return unixMicrosNow(); }
EXPORT int64_t GARVENEX_TimeManager_getTime1970Millis() { return unixMillisNow(); }
EXPORT int64_t GARVENEX_TimeManager_getTime1970Seconds() { return unixMillisNow() / 1000; }

// Local time minus UTC.
EXPORT int64_t GARVENEX_TimeManager_getTimeZoneDeltaMicros()
{
	time_t t = time(nullptr);
	struct tm local;
	localtime_r(&t, &local);
	return (int64_t)local.tm_gmtoff * 1000000;
}
