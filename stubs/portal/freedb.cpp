// Stands in for portal.dll's FreeDB client and for the FreeDB (CDDB) server, whose catalogue is laid out as the
// FreeDB database: freedb/<genre>/<disc id>, one xmcd file a disc (DTITLE=Artist / Album, DYEAR, TTITLEn).
#include "portal.h"

#include <algorithm>
#include <cstdio>
#include <dirent.h>
#include <sstream>

struct FreeDBQuery : IBase
{
	std::vector<std::pair<int64_t, int64_t>> m_tracks;    // start block (LBA) and length in blocks, in TOC order
};

struct FreeDBQueryResult : IBase
{
	ustr m_sID, m_sGenre, m_sArtist, m_sAlbum, m_sYear;
};

struct FreeDBQueryResponse : IBase
{
	std::vector<FreeDBQueryResult*> m_results;
	~FreeDBQueryResponse() { for (auto p : m_results) p->release(); }
};

struct FreeDBReadResponse : IBase
{
	ustr m_sYear;
	std::vector<std::pair<ustr, ustr>> m_tracks;          // artist, title
};

// The CDDB disc id: (sum of the digit sums of each track's start second) mod 255, the disc's length in seconds,
// the track count. A start second counts the 2-second (150-block) lead-in before block 0. The pregap of a track
// lies before its start block and does not enter the id.
static std::string discId(const FreeDBQuery& q)
{
	auto seconds = [](int64_t nBlock) { return (nBlock + 150) / 75; };
	unsigned n = 0;
	for (auto& t : q.m_tracks)
		for (int64_t s = seconds(t.first); s > 0; s /= 10) n += s % 10;
	auto& last = q.m_tracks.back();
	int64_t nLength = seconds(last.first + last.second) - seconds(q.m_tracks.front().first);
	char s[16];
	snprintf(s, sizeof s, "%08x", ((n % 0xff) << 24) | (unsigned)((nLength & 0xffff) << 8) | (unsigned)(q.m_tracks.size() & 0xff));
	return s;
}

// xmcd: KEY=value lines (a key repeated continues its value), '#' comments.
static std::map<std::string, std::string> parseXmcd(const std::string& text)
{
	std::map<std::string, std::string> keys;
	std::istringstream in(text);
	std::string line;
	while (std::getline(in, line)) {
		if (!line.empty() && line.back() == '\r') line.pop_back();
		size_t eq = line.find('=');
		if (line.empty() || line[0] == '#' || eq == std::string::npos) continue;
		keys[line.substr(0, eq)] += line.substr(eq + 1);
	}
	return keys;
}

// "Artist / Title"; without " / " the whole is the title and the artist is sDefault.
static void splitTitle(const std::string& s, const std::string& sDefault, ustr& artist, ustr& title)
{
	size_t pos = s.find(" / ");
	artist = fromUtf8(pos == std::string::npos ? sDefault : s.substr(0, pos));
	title = fromUtf8(pos == std::string::npos ? s : s.substr(pos + 3));
}

static bool validName(const std::string& s)
{
	return !s.empty() && s[0] != '.' && s.find('/') == std::string::npos;
}

// The server's answer to a query: a line "genre<TAB>id<TAB>year<TAB>Artist / Album" per genre holding the disc.
static bool serverQuery(const std::string& sDir, const std::string& sID, std::string& answer)
{
	std::string sRoot = sDir + "freedb/";
	DIR* pDir = opendir(sRoot.c_str());
	if (!pDir) {
		portalSetError(REQUEST_FAILED, u"FreeDB: no catalogue in " + fromUtf8(sRoot));
		return false;
	}
	std::vector<std::string> genres;
	while (struct dirent* e = readdir(pDir))
		if (validName(e->d_name)) genres.push_back(e->d_name);
	closedir(pDir);
	std::sort(genres.begin(), genres.end());
	for (auto& sGenre : genres) {
		std::string text;
		if (!readFile(sRoot + sGenre + "/" + sID, text)) continue;
		auto keys = parseXmcd(text);
		answer += sGenre + "\t" + sID + "\t" + keys["DYEAR"] + "\t" + keys["DTITLE"] + "\n";
	}
	return true;
}

// The server's answer to a read: the disc's xmcd file.
static bool serverRead(const std::string& sDir, const std::string& sGenre, const std::string& sID, std::string& answer)
{
	if (validName(sGenre) && validName(sID) && readFile(sDir + "freedb/" + sGenre + "/" + sID, answer)) return true;
	portalSetError(REQUEST_FAILED, fromUtf8("FreeDB: no disc " + sID + " in " + sGenre));
	return false;
}

EXPORT FreeDBQuery* PORTAL_FreeDB_createQuery(Portal* p)
{
	return p ? new FreeDBQuery : nullptr;
}

EXPORT int PORTAL_FreeDB_Query_addTrack(FreeDBQuery* q, int64_t nStartBlock, int64_t nLengthBlocks, int64_t)
{
	if (!q) return 0;
	q->m_tracks.push_back({ nStartBlock, nLengthBlocks });
	return 1;
}

EXPORT FreeDBQueryResponse* PORTAL_FreeDB_query(Portal* p, FreeDBQuery* q)
{
	portalClearError();
	if (!p || !q) return nullptr;
	if (q->m_tracks.empty()) {
		portalSetError(REQUEST_FAILED, u"FreeDB: the query has no tracks");
		return nullptr;
	}
	std::string sID = discId(*q), answer;
	if (!p->fetch("query " + sID, [&](const std::string& sDir, std::string& a) { return serverQuery(sDir, sID, a); }, answer)) return nullptr;
	auto pResponse = new FreeDBQueryResponse;
	std::istringstream in(answer);
	std::string sGenre, sDiscID, sYear, sTitle;
	while (std::getline(in, sGenre, '\t') && std::getline(in, sDiscID, '\t') && std::getline(in, sYear, '\t') && std::getline(in, sTitle)) {
		auto r = new FreeDBQueryResult;
		r->m_sGenre = fromUtf8(sGenre);
		r->m_sID = fromUtf8(sDiscID);
		r->m_sYear = fromUtf8(sYear);
		splitTitle(sTitle, "", r->m_sArtist, r->m_sAlbum);
		pResponse->m_results.push_back(r);
	}
	return pResponse;
}

EXPORT FreeDBReadResponse* PORTAL_FreeDB_read(Portal* p, const char16_t* sID, const char16_t* sGenre)
{
	portalClearError();
	if (!p) return nullptr;
	std::string id = toUtf8(U(sID)), genre = toUtf8(U(sGenre)), answer;
	if (!p->fetch("read " + genre + " " + id, [&](const std::string& sDir, std::string& a) { return serverRead(sDir, genre, id, a); }, answer)) return nullptr;
	auto keys = parseXmcd(answer);
	ustr sArtist, sAlbum;
	splitTitle(keys["DTITLE"], "", sArtist, sAlbum);
	auto pResponse = new FreeDBReadResponse;
	pResponse->m_sYear = fromUtf8(keys["DYEAR"]);
	for (int i = 0; keys.count("TTITLE" + std::to_string(i)); i++) {
		ustr artist, title;
		splitTitle(keys["TTITLE" + std::to_string(i)], toUtf8(sArtist), artist, title);
		pResponse->m_tracks.push_back({ artist, title });
	}
	return pResponse;
}

EXPORT int PORTAL_FreeDB_QueryResponse_getResultCount(FreeDBQueryResponse* p) { return p ? (int)p->m_results.size() : 0; }

EXPORT FreeDBQueryResult* PORTAL_FreeDB_QueryResponse_getResult(FreeDBQueryResponse* p, int nIndex)
{
	if (!p || nIndex < 0 || nIndex >= (int)p->m_results.size()) return nullptr;
	p->m_results[nIndex]->addRef();
	return p->m_results[nIndex];
}

EXPORT char16_t* PORTAL_FreeDB_QueryResult_getID(FreeDBQueryResult* p) { return p ? dupW(p->m_sID) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getGenre(FreeDBQueryResult* p) { return p ? dupW(p->m_sGenre) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getArtist(FreeDBQueryResult* p) { return p ? dupW(p->m_sArtist) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getAlbumName(FreeDBQueryResult* p) { return p ? dupW(p->m_sAlbum) : nullptr; }
EXPORT char16_t* PORTAL_FreeDB_QueryResult_getYear(FreeDBQueryResult* p) { return p ? dupW(p->m_sYear) : nullptr; }

EXPORT int PORTAL_FreeDB_ReadResponse_getTrackCount(FreeDBReadResponse* p) { return p ? (int)p->m_tracks.size() : 0; }
EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getYear(FreeDBReadResponse* p) { return p ? dupW(p->m_sYear) : nullptr; }

EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getArtist(FreeDBReadResponse* p, int nIndex)
{
	return p && nIndex >= 0 && nIndex < (int)p->m_tracks.size() ? dupW(p->m_tracks[nIndex].first) : nullptr;
}

EXPORT char16_t* PORTAL_FreeDB_ReadResponse_getTitle(FreeDBReadResponse* p, int nIndex)
{
	return p && nIndex >= 0 && nIndex < (int)p->m_tracks.size() ? dupW(p->m_tracks[nIndex].second) : nullptr;
}
