// Stands in for garvenex.dll's crash handler: it keeps its settings (crash file, application name and version) but
// installs no signal handler, since Mono needs the signals for itself.
#include "../common.h"

struct CrashHandlerSettings
{
	std::mutex mutex;
	ustr crashFilePath, applicationName, applicationVersion;
};

static CrashHandlerSettings s_crashHandler;

// Utils.CleanupGlobalInstances drops the settings.
static const bool s_bCleanupRegistered = (registerCleanup([] {
	std::lock_guard<std::mutex> lock(s_crashHandler.mutex);
	s_crashHandler.crashFilePath.clear();
	s_crashHandler.applicationName.clear();
	s_crashHandler.applicationVersion.clear();
}), true);

EXPORT void* GARVENEX_initializeCrashhandler(const char16_t* sCrashFilePath, const char16_t* sApplicationName, const char16_t* sApplicationVersion)
{
	std::lock_guard<std::mutex> lock(s_crashHandler.mutex);
	s_crashHandler.crashFilePath = U(sCrashFilePath);
	s_crashHandler.applicationName = U(sApplicationName);
	s_crashHandler.applicationVersion = U(sApplicationVersion);
	return nullptr;
}
