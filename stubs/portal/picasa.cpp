// Stands in for portal.dll's Picasa client and the Picasa Web Albums server: albums with a title (their description
// is not kept), photo uploads (into the album given, else into "Drop Box"), named by their title, else by the file's name.
// Albums and photos: uploads.cpp.
#include "uploads.h"

struct PicasaPortal : AlbumPortal
{
	PicasaPortal() : AlbumPortal(PICASA, u"picasa", u"Drop Box") {}
};

static bool s_bRegistered = (portalFactory(PICASA) = [] { return (Portal*)new PicasaPortal; }, true);

static PicasaPortal* picasa(Portal* p)
{
	portalClearError();
	return dynamic_cast<PicasaPortal*>(p);
}

EXPORT Item* PORTAL_Picasa_CreateAlbum(Portal* p, const char16_t* sTitle, const char16_t* sDescription)
{
	PicasaPortal* pp = picasa(p);
	return pp ? pp->createAlbum(U(sTitle), u"me") : nullptr;
}

EXPORT ObjectEnum* PORTAL_Picasa_GetAlbumList(Portal* p)
{
	PicasaPortal* pp = picasa(p);
	return pp ? pp->albumList(u"me") : nullptr;
}

EXPORT Item* PORTAL_Picasa_UploadPhoto(Portal* p, const char16_t* sUri, const char16_t* sTitle, const char16_t* sDescription, const char16_t* sAlbumId)
{
	PicasaPortal* pp = picasa(p);
	return pp ? pp->uploadPhoto(U(sUri), U(sTitle), U(sDescription), U(sAlbumId)) : nullptr;
}
