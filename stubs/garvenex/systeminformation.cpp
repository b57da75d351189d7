// Stands in for garvenex.dll's system information (Garvenex.SystemInformation, ProcessInformation).
// Monitors are devices: one stand-in primary monitor, 1920x1080, 32 bits, 96 dpi at 0,0. Processes are
// read from /proc.
#include "../common.h"

#include <dirent.h>
#include <fstream>
#include <sstream>
#include <unistd.h>

// ---- the stand-in monitor ----

static const MonitorInfo s_monitor = { 0, 0, 1920, 1080, 32, 96 };

const MonitorInfo& standInMonitor() { return s_monitor; }

EXPORT int GARVENEX_ISYSTEMINFORMATION_GetMonitorCount() { return 1; }
EXPORT int GARVENEX_ISYSTEMINFORMATION_GetPrimaryMonitorIndex() { return 0; }

EXPORT int GARVENEX_ISYSTEMINFORMATION_GetMonitorInformation(int nMonitor, MonitorInfo* pInfo)
{
	if (nMonitor != 0 || !pInfo) return 0;
	*pInfo = s_monitor;
	return 1;
}

EXPORT int GARVENEX_ISYSTEMINFORMATION_GetMonitorDPI(int nMonitor)
{
	return nMonitor == 0 ? s_monitor.dpi : 0;
}

EXPORT int GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySize(int nMinWidth, int nMinHeight)
{
	return nMinWidth <= s_monitor.width && nMinHeight <= s_monitor.height;
}

// Whether a window of the size at the position lies on the monitor.
EXPORT int GARVENEX_ISYSTEMINFORMATION_CheckAvailableDisplaySizeByPos(int x, int y, int nMinWidth, int nMinHeight)
{
	return x >= s_monitor.x && y >= s_monitor.y
		&& (int64_t)x + nMinWidth <= s_monitor.x + s_monitor.width
		&& (int64_t)y + nMinHeight <= s_monitor.y + s_monitor.height;
}

// ---- processes ----

struct ProcessNode : IBase
{
	int m_nId = 0, m_nParentId = 0;
	ustr m_sExecutable;                     // file name of the executable
};

// Reads /proc/<pid>; NULL when the process is gone.
static ProcessNode* readProcess(int nPid)
{
	std::string sDir = "/proc/" + std::to_string(nPid);
	std::ifstream in(sDir + "/stat");
	std::string sStat;
	if (!std::getline(in, sStat)) return nullptr;
	size_t nOpen = sStat.find('('), nClose = sStat.rfind(')');
	if (nOpen == std::string::npos || nClose == std::string::npos) return nullptr;
	std::istringstream rest(sStat.substr(nClose + 1));
	std::string sState;
	ProcessNode* p = new ProcessNode;
	p->m_nId = nPid;
	rest >> sState >> p->m_nParentId;
	std::string sExe = processExe(nPid);
	if (sExe.empty()) sExe = sStat.substr(nOpen + 1, nClose - nOpen - 1);
	if (sExe.size() > 10 && sExe.compare(sExe.size() - 10, 10, " (deleted)") == 0) sExe.resize(sExe.size() - 10);
	p->m_sExecutable = fromUtf8(sExe.substr(sExe.rfind('/') + 1));
	return p;
}

static std::vector<ProcessNode*> readProcesses()
{
	std::vector<ProcessNode*> nodes;
	DIR* d = opendir("/proc");
	if (!d) return nodes;
	while (struct dirent* e = readdir(d)) {
		char* pEnd;
		long nPid = strtol(e->d_name, &pEnd, 10);
		if (*pEnd || nPid <= 0) continue;
		if (ProcessNode* p = readProcess((int)nPid)) nodes.push_back(p);
	}
	closedir(d);
	return nodes;
}

static ObjectEnum* enumOf(const std::vector<ProcessNode*>& nodes)
{
	ObjectEnum* e = new ObjectEnum;
	e->m_items.assign(nodes.begin(), nodes.end());
	return e;
}

EXPORT ObjectEnum* GARVENEX_ISYSTEMINFORMATION_GetProcesses()
{
	return enumOf(readProcesses());
}

EXPORT ProcessNode* GARVENEX_ISYSTEMINFORMATION_FindProcessById(int nPid)
{
	return nPid > 0 ? readProcess(nPid) : nullptr;
}

// The condition gets a reference of its own (the C# releases it); the first process it accepts is returned.
EXPORT ProcessNode* GARVENEX_ISYSTEMINFORMATION_FindProcessFor(int (*condition)(ProcessNode*))
{
	ProcessNode* pFound = nullptr;
	for (ProcessNode* p : readProcesses()) {
		if (!pFound && condition) {
			p->addRef();
			if (condition(p)) { pFound = p; continue; }
		}
		p->release();
	}
	return pFound;
}

EXPORT ObjectEnum* GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetChildProcesses(ProcessNode* p)
{
	if (!p) return nullptr;
	std::vector<ProcessNode*> children;
	for (ProcessNode* q : readProcesses()) {
		if (q->m_nParentId == p->m_nId) children.push_back(q);
		else q->release();
	}
	return enumOf(children);
}

EXPORT IBase* GARVENEX_ISYSTEMINFORMATION_GetNextProcessInformationNode(ObjectEnum* e)
{
	return e ? e->next() : nullptr;
}

EXPORT int GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetId(ProcessNode* p)
{
	return p ? p->m_nId : 0;
}

EXPORT int GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetParentId(ProcessNode* p)
{
	return p ? p->m_nParentId : 0;
}

EXPORT StringObject* GARVENEX_ISYSTEMINFORMATION_IProcessInformationNode_GetExecutable(ProcessNode* p)
{
	return p ? new StringObject(p->m_sExecutable) : nullptr;
}
