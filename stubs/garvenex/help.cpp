// Stands in for garvenex.dll's help (HelpManager, Help). The help viewer is a host program: ShowTopic
// prints `help: <file> #<topic>` to stdout and answers whether the help file names the topic.
#include "../common.h"

#include <cstdio>
#include <sys/stat.h>

struct HelpManagerObject : IStatic {};
static HelpManagerObject s_helpManager;

struct HelpObject : IBase
{
	std::string m_sPath;
	explicit HelpObject(const std::string& sPath) : m_sPath(sPath) {}
};

EXPORT IBase* GARVENEX_getIHelpManager()
{
	return &s_helpManager;
}

EXPORT void GARVENEX_IHELPMANAGER_Release(IBase* p)
{
	if (p) p->release();
}

// A help for an existing help file; NULL (error set) otherwise.
EXPORT HelpObject* GARVENEX_IHELPMANAGER_CreateHelp(IBase* pManager, const char16_t* sUri)
{
	clearError();
	if (!pManager) return nullptr;
	std::string sPath = uriToPath(U(sUri));
	struct stat st;
	if (sPath.empty()) {
		setError("FileNotFoundError", U(sUri) + u": not a local file");
		return nullptr;
	}
	if (stat(sPath.c_str(), &st) != 0) {
		setErrno(sPath);
		return nullptr;
	}
	if (!S_ISREG(st.st_mode)) {
		setError("FileError", fromUtf8(sPath + ": not a help file"));
		return nullptr;
	}
	return new HelpObject(sPath);
}

EXPORT int GARVENEX_IHELP_ShowTopic(HelpObject* p, const char16_t* sTopic)
{
	if (!p) return 0;
	std::string sTopic8 = toUtf8(U(sTopic));
	printf("help: %s #%s\n", p->m_sPath.c_str(), sTopic8.c_str());
	fflush(stdout);
	std::string content;
	readFile(p->m_sPath, content);
	return content.find(sTopic8) != std::string::npos ? 1 : 0;
}

EXPORT void GARVENEX_IHELP_Release(IBase* p)
{
	if (p) p->release();
}
