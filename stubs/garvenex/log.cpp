// Stands in for garvenex.dll's logs (ILOG, the text-file log) and the global log manager (ILOGMANAGER),
// which is itself a log handing each entry to the logs added for its component and for all components ("").
// Its add*Info facts come from /proc, uname and sysconf; graphics adapter and display are the stand-in monitor
// of SystemInformation (one primary monitor 1920x1080, 32 bits, 96 dpi at 0,0).
#include "../common.h"

#include <algorithm>
#include <cstdio>
#include <ctime>
#include <dirent.h>
#include <fstream>
#include <map>
#include <sys/stat.h>
#include <sys/utsname.h>
#include <unistd.h>

enum { LEVEL_DEBUG, LEVEL_INFO, LEVEL_WARNING, LEVEL_ERROR };

// "yyyy-MM-dd HH:mm:ss.fff", local time
static std::string formatTime(int64_t unixMillis)
{
	time_t t = (time_t)(unixMillis / 1000);
	struct tm tm;
	localtime_r(&t, &tm);
	char s[40];
	size_t n = strftime(s, sizeof(s), "%Y-%m-%d %H:%M:%S", &tm);
	snprintf(s + n, sizeof(s) - n, ".%03d", (int)(unixMillis % 1000));
	return s;
}

struct Log : IBase
{
	std::mutex m_mutex;
	int m_nMinLevel = LEVEL_DEBUG;
	// nIndent: +1 indents after the entry, -1 unindents before it; timeMillis: garvenex time, -1 for now
	virtual void entry(int nLevel, const ustr& sComponent, const ustr& sText, int64_t timeMillis, int nIndent) = 0;
};

struct TextFileLog : Log
{
	FILE* m_pFile = nullptr;
	std::string m_sLockPath;
	bool m_bAutoFlush = true;
	int m_nDepth = 0;

	~TextFileLog()
	{
		if (m_pFile) fclose(m_pFile);
		if (!m_sLockPath.empty()) unlink(m_sLockPath.c_str());
	}

	void entry(int nLevel, const ustr& sComponent, const ustr& sText, int64_t timeMillis, int nIndent) override
	{
		static const char* LEVELS[] = { "DEBUG", "INFO", "WARNING", "ERROR" };
		std::lock_guard<std::mutex> lock(m_mutex);
		if (nIndent < 0 && m_nDepth > 0) m_nDepth--;
		if (nLevel >= m_nMinLevel) {
			int64_t ms = timeMillis < 0 ? unixMillisNow() : timeMillis - GARVENEX_EPOCH_OFFSET_MS;
			std::string sLine = formatTime(ms) + " " + LEVELS[std::min(std::max(nLevel, 0), 3)] + " ";
			if (!sComponent.empty()) sLine += toUtf8(sComponent) + ": ";
			sLine += std::string(2 * m_nDepth, ' ') + toUtf8(sText) + "\n";
			fputs(sLine.c_str(), m_pFile);
			if (m_bAutoFlush) fflush(m_pFile);
		}
		if (nIndent > 0) m_nDepth++;
	}
};

struct LogManager : Log
{
	std::multimap<ustr, Log*> m_logs;   // component ("" for all) to log, one reference each

	void addRef() override {}
	void release() override {}

	void entry(int nLevel, const ustr& sComponent, const ustr& sText, int64_t timeMillis, int nIndent) override
	{
		std::vector<Log*> targets;
		{
			std::lock_guard<std::mutex> lock(m_mutex);
			if (nLevel < m_nMinLevel && nIndent == 0) return;
			for (const ustr& sKey : { sComponent, ustr() }) {
				auto range = m_logs.equal_range(sKey);
				for (auto it = range.first; it != range.second; ++it)
					if (std::find(targets.begin(), targets.end(), it->second) == targets.end()) {
						it->second->addRef();
						targets.push_back(it->second);
					}
				if (sComponent.empty()) break;
			}
		}
		for (Log* p : targets) {
			p->entry(nLevel, sComponent, sText, timeMillis, nIndent);
			p->release();
		}
	}

	void clear()
	{
		std::multimap<ustr, Log*> logs;
		{
			std::lock_guard<std::mutex> lock(m_mutex);
			logs.swap(m_logs);
		}
		for (auto& it : logs) it.second->release();
	}
};

static LogManager* manager()
{
	static LogManager* s_pManager = [] {
		registerCleanup([] { manager()->clear(); });
		return new LogManager();
	}();
	return s_pManager;
}

// ---- facts for the add*Info calls ----

static void info(const char16_t* sComponent, const std::string& sText)
{
	manager()->entry(LEVEL_INFO, U(sComponent), fromUtf8(sText), -1, 0);
}

static std::string fileFacts(const std::string& sPath)
{
	struct stat st;
	if (stat(sPath.c_str(), &st) != 0) return sPath + ": not found";
	return sPath + ": " + std::to_string((long long)st.st_size) + " bytes, modified " + formatTime((int64_t)st.st_mtime * 1000);
}

static void executableInfos(const char16_t* c)
{
	info(c, "Executable " + fileFacts(processExe(getpid())));
	info(c, "Process id " + std::to_string(getpid()));
}

static void graphicsAdapterInfo(const char16_t* c)
{
	const MonitorInfo& m = standInMonitor();
	char s[128];
	snprintf(s, sizeof(s), "Graphics adapter: stand-in adapter, 1 monitor, %dx%d, %d bits", m.width, m.height, m.bitsPerPixel);
	info(c, s);
}

static void displayInfo(const char16_t* c)
{
	const MonitorInfo& m = standInMonitor();
	char s[128];
	snprintf(s, sizeof(s), "Display 0 (primary): %dx%d at %d,%d, %d bits, %d dpi", m.width, m.height, m.x, m.y, m.bitsPerPixel, m.dpi);
	info(c, s);
}

static void systemInfo(const char16_t* c)
{
	struct utsname u;
	if (uname(&u) == 0) info(c, std::string("System: ") + u.sysname + " " + u.release + " " + u.version + " " + u.machine + ", host " + u.nodename);
	long long nMemory = (long long)sysconf(_SC_PHYS_PAGES) * sysconf(_SC_PAGESIZE);
	info(c, "Memory: " + std::to_string(nMemory / (1024 * 1024)) + " MB");
}

static void processList(const char16_t* c)
{
	std::vector<int> pids;
	if (DIR* d = opendir("/proc")) {
		while (struct dirent* e = readdir(d))
			if (e->d_name[0] >= '0' && e->d_name[0] <= '9') pids.push_back(atoi(e->d_name));
		closedir(d);
	}
	std::sort(pids.begin(), pids.end());
	info(c, "Processes: " + std::to_string(pids.size()));
	for (int pid : pids) {
		std::string sName = processName(pid);
		if (!sName.empty()) info(c, "Process " + std::to_string(pid) + " " + sName);
	}
}

static void processorInfo(const char16_t* c)
{
	std::string sModel;
	std::ifstream in("/proc/cpuinfo");
	for (std::string s; sModel.empty() && std::getline(in, s);)
		if (s.compare(0, 10, "model name") == 0 || s.compare(0, 9, "Processor") == 0) sModel = s.substr(s.find(':') + 2);
	info(c, "Processors: " + std::to_string(sysconf(_SC_NPROCESSORS_ONLN)) + (sModel.empty() ? "" : ", " + sModel));
}

// ---- exports: the log ----

EXPORT Log* GARVENEX_createTextFileLog(const char16_t* sFileUri, const char16_t* sLockSuffix, const char16_t* sBackupSuffix, int backupCount, int bAutoFlush)
{
	clearError();
	std::string sPath;
	if (!pathOf(U(sFileUri), sPath)) return nullptr;
	std::string sBackup = sPath + toUtf8(U(sBackupSuffix));
	for (int i = backupCount; i >= 1; i--)
		rename((i == 1 ? sPath : sBackup + std::to_string(i - 1)).c_str(), (sBackup + std::to_string(i)).c_str());
	FILE* pFile = fopen(sPath.c_str(), "w");
	if (!pFile) {
		setErrno(sPath);
		return nullptr;
	}
	TextFileLog* p = new TextFileLog();
	p->m_pFile = pFile;
	p->m_bAutoFlush = bAutoFlush != 0;
	if (!U(sLockSuffix).empty()) {
		p->m_sLockPath = sPath + toUtf8(U(sLockSuffix));
		if (FILE* pLock = fopen(p->m_sLockPath.c_str(), "w")) {
			fprintf(pLock, "%d\n", (int)getpid());
			fclose(pLock);
		}
	}
	return p;
}

EXPORT int GARVENEX_ILOG_setMinLogLevel(Log* p, int nLevel)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	p->m_nMinLevel = nLevel;
	return 1;
}

EXPORT int GARVENEX_ILOG_getMinLogLevel(Log* p)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	return p->m_nMinLevel;
}

static int logEntry(Log* p, int nLevel, const char16_t* sComponent, const ustr& sText, int64_t timeMillis = -1, int nIndent = 0)
{
	if (!p) return 0;
	p->entry(nLevel, U(sComponent), sText, timeMillis, nIndent);
	return 1;
}

EXPORT int GARVENEX_ILOG_indent(Log* p, int nLevel, const char16_t* c, const char16_t* s, int64_t t) { return logEntry(p, nLevel, c, U(s), t, 1); }
EXPORT int GARVENEX_ILOG_unindent(Log* p, int nLevel, const char16_t* c, const char16_t* s, int64_t t) { return logEntry(p, nLevel, c, U(s), t, -1); }
EXPORT int GARVENEX_ILOG_log(Log* p, int nLevel, const char16_t* c, const char16_t* s, int64_t t) { return logEntry(p, nLevel, c, U(s), t); }
EXPORT int GARVENEX_ILOG_logDebug(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_DEBUG, c, U(s)); }
EXPORT int GARVENEX_ILOG_logInfo(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_INFO, c, U(s)); }
EXPORT int GARVENEX_ILOG_logWarning(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_WARNING, c, U(s)); }
EXPORT int GARVENEX_ILOG_logError(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_ERROR, c, U(s)); }
EXPORT int GARVENEX_ILOG_logException(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_ERROR, c, u"Exception: " + U(s)); }
EXPORT int GARVENEX_ILOG_logFeatureStart(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_INFO, c, u"Feature start: " + U(s)); }
EXPORT int GARVENEX_ILOG_logFeatureEnd(Log* p, const char16_t* c, const char16_t* s) { return logEntry(p, LEVEL_INFO, c, u"Feature end: " + U(s)); }
EXPORT int GARVENEX_ILOG_logInfoValue(Log* p, const char16_t* sInfoId, const char16_t* sValue) { return logEntry(p, LEVEL_INFO, u"", U(sInfoId) + u" = " + U(sValue)); }

// ---- exports: the log manager ----

EXPORT Log* GARVENEX_ILOGMANAGER_getInstance()
{
	return manager();
}

EXPORT int GARVENEX_ILOGMANAGER_addLog(const char16_t* sComponent, Log* pLog)
{
	if (!pLog || pLog == manager()) return 0;
	pLog->addRef();
	std::lock_guard<std::mutex> lock(manager()->m_mutex);
	manager()->m_logs.emplace(U(sComponent), pLog);
	return 1;
}

EXPORT int GARVENEX_ILOGMANAGER_removeLog(const char16_t* sComponent, Log* pLog)
{
	LogManager* m = manager();
	{
		std::lock_guard<std::mutex> lock(m->m_mutex);
		auto range = m->m_logs.equal_range(U(sComponent));
		auto it = std::find_if(range.first, range.second, [&](const std::pair<const ustr, Log*>& e) { return e.second == pLog; });
		if (it == range.second) return 0;
		m->m_logs.erase(it);
	}
	pLog->release();
	return 1;
}

EXPORT int GARVENEX_ILOGMANAGER_addMainExecutableInfos(const char16_t* c) { executableInfos(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addGraphicsAdapterInfo(const char16_t* c) { graphicsAdapterInfo(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addDisplayInfo(const char16_t* c) { displayInfo(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addSystemInfo(const char16_t* c) { systemInfo(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addProcessList(const char16_t* c) { processList(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addProcessorInfo(const char16_t* c) { processorInfo(c); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addModuleInfo(const char16_t* c, const char16_t* sFilename) { info(c, "Module " + fileFacts(toUtf8(U(sFilename)))); return 1; }
EXPORT int GARVENEX_ILOGMANAGER_addModuleInfoUri(const char16_t* c, const char16_t* sUri) { info(c, "Module " + fileFacts(uriToPath(U(sUri)))); return 1; }

EXPORT int GARVENEX_ILOGMANAGER_addAllInfos(const char16_t* c)
{
	executableInfos(c);
	graphicsAdapterInfo(c);
	displayInfo(c);
	systemInfo(c);
	processList(c);
	processorInfo(c);
	return 1;
}
