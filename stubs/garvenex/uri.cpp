// Stands in for garvenex.dll's URIs (IURI) and path helpers (IPATHES): RFC 3986 parsing, resolution and parts.
#include "../common.h"

#include <cstring>
#include <sys/stat.h>
#include <unistd.h>

static const char* PATH_KEEP = "!$&'()*+,;=:@/";
static const char* QUERY_KEEP = "!$&'()*+,;=:@/?";

static bool isUnreserved(char16_t c)
{
	return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '.' || c == '_' || c == '~';
}

ustr uriEscape(const ustr& s, const char* keep)
{
	static const char* HEX = "0123456789ABCDEF";
	ustr out;
	for (unsigned char b : toUtf8(s)) {
		if (b < 0x80 && (isUnreserved(b) || strchr(keep, b))) out += (char16_t)b;
		else { out += u'%'; out += (char16_t)HEX[b >> 4]; out += (char16_t)HEX[b & 15]; }
	}
	return out;
}

static int hexValue(char16_t c)
{
	if (c >= '0' && c <= '9') return c - '0';
	if (c >= 'a' && c <= 'f') return c - 'a' + 10;
	if (c >= 'A' && c <= 'F') return c - 'A' + 10;
	return -1;
}

ustr uriUnescape(const ustr& s)
{
	std::string bytes;
	for (size_t i = 0; i < s.size(); i++) {
		if (s[i] == '%' && i + 2 < s.size() && hexValue(s[i + 1]) >= 0 && hexValue(s[i + 2]) >= 0) {
			bytes += (char)(hexValue(s[i + 1]) * 16 + hexValue(s[i + 2]));
			i += 2;
		}
		else bytes += toUtf8(ustr(1, s[i]));
	}
	return fromUtf8(bytes);
}

// Escapes what a component may not hold as it is, keeping escapes already there.
static ustr normalize(const ustr& s, const char* keep)
{
	ustr out;
	for (size_t i = 0; i < s.size(); i++) {
		if (s[i] == '%' && i + 2 < s.size() && hexValue(s[i + 1]) >= 0 && hexValue(s[i + 2]) >= 0) out += s[i];
		else out += uriEscape(ustr(1, s[i]), keep);
	}
	return out;
}

bool UriParts::parse(const ustr& s)
{
	*this = UriParts();
	size_t pos = 0;
	size_t colon = s.find(u':');
	if (colon != ustr::npos && colon > 0 && ((s[0] | 0x20) >= 'a' && (s[0] | 0x20) <= 'z')) {
		bool ok = true;
		for (size_t i = 0; i < colon; i++) {
			char16_t c = s[i];
			if (!(isUnreserved(c) || c == '+') || c == '_' || c == '~') ok = false;
		}
		if (ok) { scheme = s.substr(0, colon); pos = colon + 1; }
	}
	size_t end = s.find_first_of(u"?#", pos);
	if (end == ustr::npos) end = s.size();
	if (s.compare(pos, 2, u"//") == 0) {
		hasAuthority = true;
		size_t authEnd = s.find_first_of(u"/?#", pos + 2);
		if (authEnd == ustr::npos) authEnd = s.size();
		ustr auth = s.substr(pos + 2, authEnd - pos - 2);
		size_t at = auth.rfind(u'@');
		if (at != ustr::npos) { userInfo = normalize(auth.substr(0, at), "!$&'()*+,;=:"); auth = auth.substr(at + 1); }
		size_t portColon = auth.rfind(u':');
		if (portColon != ustr::npos && auth.find(u']', portColon) == ustr::npos) { port = auth.substr(portColon + 1); auth = auth.substr(0, portColon); }
		host = normalize(auth, "!$&'()*+,;=[]:");
		pos = authEnd;
		end = s.find_first_of(u"?#", pos);
		if (end == ustr::npos) end = s.size();
	}
	path = normalize(s.substr(pos, end - pos), PATH_KEEP);
	pos = end;
	if (pos < s.size() && s[pos] == '?') {
		size_t hash = s.find(u'#', pos);
		if (hash == ustr::npos) hash = s.size();
		hasQuery = true;
		query = normalize(s.substr(pos + 1, hash - pos - 1), QUERY_KEEP);
		pos = hash;
	}
	if (pos < s.size() && s[pos] == '#') {
		hasFragment = true;
		fragment = normalize(s.substr(pos + 1), QUERY_KEEP);
	}
	return true;
}

ustr UriParts::toString() const
{
	ustr s;
	if (!scheme.empty()) s += scheme + u":";
	if (hasAuthority) {
		s += u"//";
		if (!userInfo.empty()) s += userInfo + u"@";
		s += host;
		if (!port.empty()) s += u":" + port;
	}
	s += path;
	if (hasQuery) s += u"?" + query;
	if (hasFragment) s += u"#" + fragment;
	return s;
}

bool UriParts::isFolder() const
{
	return path.empty() ? hasAuthority : path.back() == '/';
}

ustr UriParts::lastSegment() const
{
	ustr p = path;
	if (!p.empty() && p.back() == '/') p.pop_back();
	size_t slash = p.rfind(u'/');
	return slash == ustr::npos ? p : p.substr(slash + 1);
}

ustr extensionOf(const ustr& sName)
{
	size_t dot = sName.rfind(u'.');
	return (dot == ustr::npos || dot == 0) ? ustr() : sName.substr(dot);
}

// The parent folder's path: "/a/b/c.txt" and "/a/b/c/" give "/a/b/"; "/" and "" give "".
static ustr parentPath(const ustr& path)
{
	ustr p = path;
	if (!p.empty() && p.back() == '/') p.pop_back();
	size_t slash = p.rfind(u'/');
	return slash == ustr::npos ? ustr() : p.substr(0, slash + 1);
}

static ustr removeDotSegments(ustr in)
{
	ustr out;
	while (!in.empty()) {
		if (startsWith(in, u"../")) in.erase(0, 3);
		else if (startsWith(in, u"./")) in.erase(0, 2);
		else if (startsWith(in, u"/./")) in.erase(0, 2);
		else if (in == u"/.") in = u"/";
		else if (startsWith(in, u"/../") || in == u"/..") {
			in = in.size() == 3 ? ustr(u"/") : in.substr(3);
			size_t slash = out.rfind(u'/');
			out.erase(slash == ustr::npos ? 0 : slash);
		}
		else if (in == u"." || in == u"..") in.clear();
		else {
			size_t next = in.find(u'/', in[0] == '/' ? 1 : 0);
			if (next == ustr::npos) next = in.size();
			out += in.substr(0, next);
			in.erase(0, next);
		}
	}
	return out;
}

// RFC 3986 5.2.2
static UriParts resolve(const UriParts& base, const UriParts& rel)
{
	UriParts t;
	if (!rel.scheme.empty()) { t = rel; t.path = removeDotSegments(rel.path); return t; }
	t.scheme = base.scheme;
	if (rel.hasAuthority) {
		t.hasAuthority = true; t.userInfo = rel.userInfo; t.host = rel.host; t.port = rel.port;
		t.path = removeDotSegments(rel.path); t.hasQuery = rel.hasQuery; t.query = rel.query;
	}
	else {
		t.hasAuthority = base.hasAuthority; t.userInfo = base.userInfo; t.host = base.host; t.port = base.port;
		if (rel.path.empty()) {
			t.path = base.path;
			t.hasQuery = rel.hasQuery || base.hasQuery;
			t.query = rel.hasQuery ? rel.query : base.query;
		}
		else {
			if (rel.path[0] == '/') t.path = removeDotSegments(rel.path);
			else {
				ustr merged = (base.hasAuthority && base.path.empty()) ? u"/" + rel.path
					: base.path.substr(0, base.path.rfind(u'/') == ustr::npos ? 0 : base.path.rfind(u'/') + 1) + rel.path;
				t.path = removeDotSegments(merged);
			}
			t.hasQuery = rel.hasQuery; t.query = rel.query;
		}
	}
	t.hasFragment = rel.hasFragment; t.fragment = rel.fragment;
	return t;
}

static bool sameAuthority(const UriParts& a, const UriParts& b)
{
	return lower(a.scheme) == lower(b.scheme) && a.hasAuthority == b.hasAuthority && a.userInfo == b.userInfo
		&& lower(a.host) == lower(b.host) && a.port == b.port;
}

// Makes `uri` relative to the folder of `base` when both share scheme and authority.
static void makeRelative(UriParts& uri, const UriParts& base)
{
	if (!sameAuthority(uri, base) || uri.path.empty() || uri.path[0] != '/') return;
	ustr baseDir = base.path.substr(0, base.path.rfind(u'/') + 1);
	size_t common = 0;
	for (size_t i = 0; i < baseDir.size() && i < uri.path.size() && baseDir[i] == uri.path[i]; i++)
		if (baseDir[i] == '/') common = i + 1;
	ustr rel;
	for (size_t i = common; i < baseDir.size(); i++) if (baseDir[i] == '/') rel += u"../";
	rel += uri.path.substr(common);
	if (rel.empty()) rel = u"./";
	else if (rel.find(u':') < rel.find(u'/')) rel = u"./" + rel;
	uri.scheme.clear(); uri.hasAuthority = false; uri.userInfo.clear(); uri.host.clear(); uri.port.clear();
	uri.path = rel;
}

ustr pathToUri(const std::string& sPath)
{
	std::string p = sPath;
	if (p.empty()) return ustr();
	if (p[0] != '/') {
		char cwd[4096];
		if (getcwd(cwd, sizeof(cwd))) p = std::string(cwd) + (std::string(cwd) == "/" ? "" : "/") + p;
	}
	struct stat st;
	if (p.back() != '/' && stat(p.c_str(), &st) == 0 && S_ISDIR(st.st_mode)) p += '/';
	return u"file://" + uriEscape(fromUtf8(p), PATH_KEEP);
}

std::string uriToPath(const ustr& sUri)
{
	UriParts u;
	u.parse(sUri);
	if (lower(u.scheme) != u"file" || u.path.empty()) return std::string();
	std::string p = toUtf8(uriUnescape(u.path));
	if (p.size() > 1 && p.back() == '/') p.pop_back();
	return p;
}

ustr parentUri(const ustr& sUri)
{
	UriParts u;
	u.parse(sUri);
	ustr parent = parentPath(u.path);
	if (parent.empty()) return ustr();
	u.path = parent;
	u.hasQuery = u.hasFragment = false;
	u.query.clear(); u.fragment.clear();
	return u.toString();
}

ustr uriFilename(const ustr& sUri)
{
	UriParts u;
	u.parse(sUri);
	return u.isFolder() ? ustr() : uriUnescape(u.lastSegment());
}

// ---- IURI ----

struct UriObject : IBase
{
	UriParts m_parts;
};

static UriObject* newUri(const UriParts& parts)
{
	UriObject* p = new UriObject();
	p->m_parts = parts;
	return p;
}

static UriParts partsOf(UriObject* p)
{
	return p ? p->m_parts : UriParts();
}

static StringObject* str(const ustr& s)
{
	return new StringObject(s);
}

EXPORT UriObject* GARVENEX_IURI_CreateUri()
{
	return new UriObject();
}

EXPORT UriObject* GARVENEX_IURI_CreateUri2(const char16_t* sEscapedUri)
{
	UriObject* p = new UriObject();
	p->m_parts.parse(U(sEscapedUri));
	return p;
}

EXPORT UriObject* GARVENEX_IURI_CreateUri3(UriObject* pParent, UriObject* pRelative)
{
	return newUri(resolve(partsOf(pParent), partsOf(pRelative)));
}

EXPORT UriObject* GARVENEX_IURI_CreateUri4(const char16_t* sScheme, const char16_t* sPath, const char16_t* sHost, const char16_t* sPort,
	const char16_t* sUserInfo, const char16_t* sQuery, const char16_t* sFragment)
{
	UriParts u;
	u.scheme = U(sScheme);
	u.path = uriEscape(U(sPath), PATH_KEEP);
	u.host = uriEscape(U(sHost), "!$&'()*+,;=[]:");
	u.port = U(sPort);
	u.userInfo = uriEscape(U(sUserInfo), "!$&'()*+,;=:");
	u.hasAuthority = sHost || (!u.scheme.empty() && startsWith(u.path, u"/"));
	if (u.hasAuthority && !u.path.empty() && u.path[0] != '/') u.path = u"/" + u.path;
	u.hasQuery = sQuery != nullptr;
	u.query = uriEscape(U(sQuery), "!$&'()*+,;=:@/?");
	u.hasFragment = sFragment != nullptr;
	u.fragment = uriEscape(U(sFragment), "!$&'()*+,;=:@/?");
	return newUri(u);
}

EXPORT StringObject* GARVENEX_IURI_toString(UriObject* p) { return str(partsOf(p).toString()); }
EXPORT int GARVENEX_IURI_isEmpty(UriObject* p) { return partsOf(p).toString().empty(); }
EXPORT int GARVENEX_IURI_isRelative(UriObject* p) { return partsOf(p).scheme.empty(); }
EXPORT int GARVENEX_IURI_isFolder(UriObject* p) { return partsOf(p).isFolder(); }
EXPORT StringObject* GARVENEX_IURI_getScheme(UriObject* p) { return str(partsOf(p).scheme); }
EXPORT StringObject* GARVENEX_IURI_getPath(UriObject* p) { return str(uriUnescape(partsOf(p).path)); }
EXPORT StringObject* GARVENEX_IURI_getEscapedPath(UriObject* p) { return str(partsOf(p).path); }
EXPORT StringObject* GARVENEX_IURI_getHost(UriObject* p) { return str(uriUnescape(partsOf(p).host)); }
EXPORT StringObject* GARVENEX_IURI_getPort(UriObject* p) { return str(partsOf(p).port); }
EXPORT StringObject* GARVENEX_IURI_getUserInfo(UriObject* p) { return str(uriUnescape(partsOf(p).userInfo)); }
EXPORT StringObject* GARVENEX_IURI_getFragment(UriObject* p) { return str(uriUnescape(partsOf(p).fragment)); }
EXPORT StringObject* GARVENEX_IURI_getEscapedFragment(UriObject* p) { return str(partsOf(p).fragment); }
EXPORT int GARVENEX_IURI_hasQuery(UriObject* p) { return partsOf(p).hasQuery; }
EXPORT StringObject* GARVENEX_IURI_getQuery(UriObject* p) { return str(uriUnescape(partsOf(p).query)); }
EXPORT StringObject* GARVENEX_IURI_getEscapedQuery(UriObject* p) { return str(partsOf(p).query); }

EXPORT int GARVENEX_IURI_hasFilename(UriObject* p)
{
	UriParts u = partsOf(p);
	return !u.isFolder() && !u.lastSegment().empty();
}

EXPORT StringObject* GARVENEX_IURI_getEscapedFilename(UriObject* p)
{
	UriParts u = partsOf(p);
	return str(u.isFolder() ? ustr() : u.lastSegment());
}

EXPORT StringObject* GARVENEX_IURI_getFilename(UriObject* p)
{
	return str(uriFilename(partsOf(p).toString()));
}

EXPORT int GARVENEX_IURI_hasItemname(UriObject* p) { return !partsOf(p).lastSegment().empty(); }
EXPORT StringObject* GARVENEX_IURI_getItemname(UriObject* p) { return str(uriUnescape(partsOf(p).lastSegment())); }
EXPORT int GARVENEX_IURI_hasFileExtension(UriObject* p) { return !extensionOf(uriFilename(partsOf(p).toString())).empty(); }
EXPORT StringObject* GARVENEX_IURI_getFileExtension(UriObject* p) { return str(extensionOf(uriFilename(partsOf(p).toString()))); }
EXPORT int GARVENEX_IURI_hasParentFolder(UriObject* p) { return !parentPath(partsOf(p).path).empty(); }

EXPORT UriObject* GARVENEX_IURI_getParentFolderURI(UriObject* p)
{
	ustr parent = parentUri(partsOf(p).toString());
	if (parent.empty()) return nullptr;
	UriObject* pParent = new UriObject();
	pParent->m_parts.parse(parent);
	return pParent;
}

EXPORT UriObject* GARVENEX_IURI_getFolderURI(UriObject* p)
{
	if (!p) return nullptr;
	if (!p->m_parts.isFolder()) return GARVENEX_IURI_getParentFolderURI(p);
	UriParts u = p->m_parts;
	u.hasQuery = u.hasFragment = false;
	u.query.clear(); u.fragment.clear();
	return newUri(u);
}

EXPORT void GARVENEX_IURI_makeRelative(UriObject* p, UriObject* pBase)
{
	if (p && pBase) makeRelative(p->m_parts, pBase->m_parts);
}

EXPORT StringEnum* GARVENEX_IURI_getQueryNames(UriObject* p)
{
	UriParts u = partsOf(p);
	if (!u.hasQuery) return nullptr;
	StringEnum* e = new StringEnum();
	size_t pos = 0;
	while (pos <= u.query.size()) {
		size_t amp = u.query.find(u'&', pos);
		if (amp == ustr::npos) amp = u.query.size();
		ustr pair = u.query.substr(pos, amp - pos);
		if (!pair.empty()) e->m_items.push_back(uriUnescape(pair.substr(0, pair.find(u'='))));
		pos = amp + 1;
	}
	return e;
}

EXPORT StringObject* GARVENEX_IURI_getNextQueryName(StringEnum* e)
{
	return e ? e->nextObject() : nullptr;
}

EXPORT int GARVENEX_IURI_isRoot(UriObject* p)
{
	UriParts u = partsOf(p);
	return !u.scheme.empty() && (u.path.empty() || u.path == u"/");
}

EXPORT int GARVENEX_IURI_isRootFolder(UriObject* p)
{
	return GARVENEX_IURI_isRoot(p) && partsOf(p).isFolder();
}

// ---- IPATHES ----

EXPORT char16_t* GARVENEX_NativePathToUri(const char16_t* sNativePath)
{
	ustr s = pathToUri(toUtf8(U(sNativePath)));
	return s.empty() ? nullptr : dupW(s);
}

EXPORT char16_t* GARVENEX_UriToNativePath(const char16_t* sUri)
{
	std::string p = uriToPath(U(sUri));
	return p.empty() ? nullptr : dupW8(p);
}

EXPORT int GARVENEX_HasParentFolder(const char16_t* sUri)
{
	return !parentUri(U(sUri)).empty();
}

EXPORT char16_t* GARVENEX_GetParentFolder(const char16_t* sUri)
{
	std::string p = uriToPath(parentUri(U(sUri)));
	return p.empty() ? nullptr : dupW8(p);
}

EXPORT char16_t* GARVENEX_GetParentFolderUri(const char16_t* sUri)
{
	ustr s = parentUri(U(sUri));
	return s.empty() ? nullptr : dupW(s);
}

EXPORT char16_t* GARVENEX_GetScheme(const char16_t* sUri)
{
	UriParts u;
	u.parse(U(sUri));
	return dupW(u.scheme);
}

EXPORT int GARVENEX_HasFilename(const char16_t* sUri) { return !uriFilename(U(sUri)).empty(); }
EXPORT char16_t* GARVENEX_GetFilename(const char16_t* sUri) { return dupW(uriFilename(U(sUri))); }
EXPORT int GARVENEX_HasFileExtension(const char16_t* sUri) { return !extensionOf(uriFilename(U(sUri))).empty(); }
EXPORT char16_t* GARVENEX_GetFileExtension(const char16_t* sUri) { return dupW(extensionOf(uriFilename(U(sUri)))); }

EXPORT int GARVENEX_IPATHES_IsChildOf(const char16_t* sParentUri, const char16_t* sChildUri)
{
	UriParts parent, child;
	parent.parse(U(sParentUri));
	child.parse(U(sChildUri));
	ustr dir = parent.path;
	if (dir.empty() || dir.back() != '/') dir += u'/';
	return sameAuthority(parent, child) && child.path.size() > dir.size() && startsWith(child.path, dir);
}
