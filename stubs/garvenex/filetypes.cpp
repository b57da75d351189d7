// Stands in for garvenex.dll's file types (FileTypesManager, FileType: the desktop's registry of types) and its
// icon renderer (GarvenexImageObject.LoadIcon). Types are named from their extension (`TXT File`, `File` with
// none); the associated application is the desktop's, so there is none. The renderer is not rebuilt: an icon is a
// blank (transparent BGRA) image of the asked size.
#include "../common.h"

struct FileType : IBase
{
	ustr m_sExt;                                // lower case, with its dot; "" when none
};

static FileType* typeOf(const ustr& sExt)
{
	FileType* p = new FileType();
	p->m_sExt = sExt.empty() || sExt[0] == '.' ? lower(sExt) : u"." + lower(sExt);
	if (p->m_sExt == u".") p->m_sExt.clear();
	return p;
}

EXPORT FileType* GARVENEX_FileTypeGetFileTypeFromExtension(const char16_t* sExt) { return typeOf(U(sExt)); }

EXPORT FileType* GARVENEX_FileTypeGetFileTypeFromURI(const char16_t* sUri)
{
	UriParts u;
	if (!u.parse(U(sUri))) return nullptr;
	return typeOf(extensionOf(uriUnescape(u.lastSegment())));
}

EXPORT char16_t* GARVENEX_FileTypeGetDisplayName(FileType* p)
{
	if (!p) return nullptr;
	if (p->m_sExt.empty()) return dupW(u"File");
	ustr name = p->m_sExt.substr(1);
	for (char16_t& c : name) if (c >= 'a' && c <= 'z') c -= 'a' - 'A';
	return dupW(name + u" File");
}

// The same icon URI as the file objects give.
EXPORT char16_t* GARVENEX_FileTypeGetIconURI(FileType* p)
{
	if (!p) return nullptr;
	return dupW(fileIconUri(p->m_sExt));
}

EXPORT char16_t* GARVENEX_FileTypeGetAssociatedApplicationName(FileType*) { return nullptr; }
EXPORT char16_t* GARVENEX_FileTypeGetAssociatedApplicationURI(FileType*) { return nullptr; }

// ---- images ----

struct ImageObject : IBase
{
	int m_nWidth, m_nHeight;
	std::vector<uint8_t> m_pixels;              // BGRA, rows of 4 * width bytes
	ImageObject(int w, int h) : m_nWidth(w), m_nHeight(h), m_pixels((size_t)w * h * 4, 0) {}
};

// An icon: URI, or one naming an existing file or folder of a known file system; NULL otherwise.
EXPORT ImageObject* GARVENEX_ImageObject_LoadIcon(const char16_t* sUri, int nWidth, int nHeight)
{
	clearError();
	ustr uri = U(sUri);
	if (nWidth <= 0 || nHeight <= 0 || nWidth > 4096 || nHeight > 4096) { setError("FileError", u"invalid icon size"); return nullptr; }
	if (lower(uri.substr(0, 5)) != u"icon:") {
		IFileSystem* fs = fileSystemFor(uri);
		FileInfo info;
		bool ok = fs && fs->stat(uri, info);
		if (fs) fs->release();
		if (!ok) { if (!fs) setError("FileNotFoundError", uri + u" is on no file system"); return nullptr; }
	}
	return new ImageObject(nWidth, nHeight);
}

EXPORT int GARVENEX_ImageObject_IsValid(ImageObject* p) { return p && !p->m_pixels.empty(); }
EXPORT uint8_t* GARVENEX_ImageObject_GetBuffer(ImageObject* p) { return p ? p->m_pixels.data() : nullptr; }
EXPORT int GARVENEX_ImageObject_GetWidth(ImageObject* p) { return p ? p->m_nWidth : 0; }
EXPORT int GARVENEX_ImageObject_GetHeight(ImageObject* p) { return p ? p->m_nHeight : 0; }
EXPORT int GARVENEX_ImageObject_GetStride(ImageObject* p) { return p ? p->m_nWidth * 4 : 0; }
