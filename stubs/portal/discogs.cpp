// Stands in for portal.dll's Discogs client, its image manager and the Discogs server, whose catalogue is
// discogs/releases.txt (a release a line: id<TAB>artist<TAB>title<TAB>image file names, comma-separated) and the
// images in discogs/images/. The images' "online" addresses are their file URIs.
#include "portal.h"

#include <filesystem>
#include <sstream>

namespace fs = std::filesystem;

struct DiscogsSearch : IBase
{
	ustr m_sTitle, m_sArtist;
};

struct DiscogsItem : IBase
{
	ustr m_sTitle, m_sImageUrl;
};

struct DiscogsSearchResult : IBase
{
	std::vector<DiscogsItem*> m_items;
	~DiscogsSearchResult() { for (auto p : m_items) p->release(); }
};

struct ImageManager : IBase
{
	std::string m_sFolder;                                  // $TMPDIR/<sub-folder>/
};

struct Release
{
	std::string id, artist, title;
	std::vector<std::string> images;                        // native paths
};

static bool loadReleases(const std::string& sDir, std::vector<Release>& releases)
{
	std::string text, line;
	if (!readFile(sDir + "discogs/releases.txt", text)) {
		portalSetError(REQUEST_FAILED, fromUtf8("Discogs: no catalogue in " + sDir + "discogs/"));
		return false;
	}
	std::istringstream in(text);
	while (std::getline(in, line)) {
		if (!line.empty() && line.back() == '\r') line.pop_back();
		if (line.empty() || line[0] == '#') continue;
		std::istringstream fields(line);
		Release r;
		std::string images, image;
		std::getline(fields, r.id, '\t');
		std::getline(fields, r.artist, '\t');
		std::getline(fields, r.title, '\t');
		std::getline(fields, images);
		std::istringstream names(images);
		while (std::getline(names, image, ','))
			if (!image.empty()) r.images.push_back(sDir + "discogs/images/" + image);
		releases.push_back(r);
	}
	return true;
}

static bool contains(const std::string& s, const ustr& part)
{
	return lower(fromUtf8(s)).find(lower(part)) != ustr::npos;
}

// The server's answer to a search: a line "Artist - Title<TAB>image URL" per release whose artist and title
// hold the asked parts (case-insensitive).
static bool serverSearch(const std::string& sDir, const DiscogsSearch& search, std::string& answer)
{
	std::vector<Release> releases;
	if (!loadReleases(sDir, releases)) return false;
	for (auto& r : releases)
		if (contains(r.artist, search.m_sArtist) && contains(r.title, search.m_sTitle))
			answer += r.artist + " - " + r.title + "\t" + (r.images.empty() ? "" : toUtf8(pathToUri(r.images[0]))) + "\n";
	return true;
}

EXPORT DiscogsSearch* PORTAL_Discogs_createSearch(Portal* p)
{
	return p ? new DiscogsSearch : nullptr;
}

EXPORT int PORTAL_Discogs_Search_setTitle(DiscogsSearch* p, const char16_t* sTitle)
{
	if (!p) return 0;
	p->m_sTitle = U(sTitle);
	return 1;
}

EXPORT int PORTAL_Discogs_Search_setArtist(DiscogsSearch* p, const char16_t* sArtist)
{
	if (!p) return 0;
	p->m_sArtist = U(sArtist);
	return 1;
}

EXPORT DiscogsSearchResult* PORTAL_Discogs_executeSearch(Portal* p, DiscogsSearch* pSearch)
{
	portalClearError();
	if (!p || !pSearch) return nullptr;
	std::string answer, sTitle, sImage;
	std::string sRequest = "search " + toUtf8(lower(pSearch->m_sArtist)) + "\t" + toUtf8(lower(pSearch->m_sTitle));
	if (!p->fetch(sRequest, [&](const std::string& sDir, std::string& a) { return serverSearch(sDir, *pSearch, a); }, answer)) return nullptr;
	auto pResult = new DiscogsSearchResult;
	std::istringstream in(answer);
	while (std::getline(in, sTitle, '\t') && std::getline(in, sImage)) {
		auto pItem = new DiscogsItem;
		pItem->m_sTitle = fromUtf8(sTitle);
		pItem->m_sImageUrl = fromUtf8(sImage);
		pResult->m_items.push_back(pItem);
	}
	return pResult;
}

EXPORT int PORTAL_Discogs_SearchResult_getItemCount(DiscogsSearchResult* p) { return p ? (int)p->m_items.size() : 0; }

EXPORT DiscogsItem* PORTAL_Discogs_SearchResult_getItemAt(DiscogsSearchResult* p, int nIndex)
{
	if (!p || nIndex < 0 || nIndex >= (int)p->m_items.size()) return nullptr;
	p->m_items[nIndex]->addRef();
	return p->m_items[nIndex];
}

EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getTitle(DiscogsItem* p) { return p ? dupW(p->m_sTitle) : nullptr; }

// NULL for a release without images.
EXPORT char16_t* PORTAL_Discogs_SearchResultItem_getImageUrl(DiscogsItem* p)
{
	return p && !p->m_sImageUrl.empty() ? dupW(p->m_sImageUrl) : nullptr;
}

// ---- ImageManager: "downloads" (copies) images once into $TMPDIR/<sub-folder>/ ----

EXPORT ImageManager* PORTAL_Discogs_ImageManager_create(const char16_t* sTempSubFolderName)
{
	portalClearError();
	std::string sName = toUtf8(U(sTempSubFolderName));
	auto p = new ImageManager;
	p->m_sFolder = tempDir() + "/" + (sName.empty() ? "discogs-images" : sName) + "/";
	makeDirs(p->m_sFolder);
	return p;
}

EXPORT char16_t* PORTAL_Discogs_ImageManager_getLocalTempFolderUri(ImageManager* p)
{
	return p ? dupW(pathToUri(p->m_sFolder)) : nullptr;
}

// The local URI of the copy named sName of the image at sSource, copied when not there yet.
static char16_t* localImage(ImageManager* p, const std::string& sSource, const std::string& sName)
{
	std::string sTarget = p->m_sFolder + sName;
	std::error_code ec;
	if (!fs::exists(sTarget)) {
		makeDirs(p->m_sFolder);
		if (!fs::copy_file(sSource, sTarget, ec)) {
			portalSetError(REQUEST_FAILED, fromUtf8("Discogs: cannot get the image " + sSource + ": " + ec.message()));
			return nullptr;
		}
	}
	return dupW(pathToUri(sTarget));
}

// The image nIndex of a release of the shipped catalogue (an ImageManager belongs to no portal).
EXPORT char16_t* PORTAL_Discogs_ImageManager_getImage(ImageManager* p, int nReleaseId, int nIndex)
{
	portalClearError();
	std::vector<Release> releases;
	if (!p || !loadReleases(defaultDataDir(), releases)) return nullptr;
	for (auto& r : releases)
		if (r.id == std::to_string(nReleaseId) && nIndex >= 0 && nIndex < (int)r.images.size())
			return localImage(p, r.images[nIndex], r.id + "-" + std::to_string(nIndex) + toUtf8(extensionOf(fromUtf8(r.images[nIndex]))));
	portalSetError(REQUEST_FAILED, fromUtf8("Discogs: no image " + std::to_string(nIndex) + " of release " + std::to_string(nReleaseId)));
	return nullptr;
}

// An http(s) address cannot be reached: NULL.
EXPORT char16_t* PORTAL_Discogs_ImageManager_getImage1(ImageManager* p, const char16_t* sOnlineImageUri)
{
	portalClearError();
	std::string sPath = uriToPath(U(sOnlineImageUri));
	if (!p) return nullptr;
	if (sPath.empty()) {
		portalSetError(REQUEST_FAILED, u"Discogs: cannot reach " + U(sOnlineImageUri));
		return nullptr;
	}
	return localImage(p, sPath, toUtf8(uriFilename(U(sOnlineImageUri))));
}

EXPORT int PORTAL_Discogs_ImageManager_clearCache(ImageManager* p)
{
	if (!p) return 0;
	std::error_code ec;
	for (auto& e : fs::directory_iterator(p->m_sFolder, ec))
		if (e.is_regular_file()) fs::remove(e.path(), ec);
	return 1;
}
