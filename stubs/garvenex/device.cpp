// Stands in for garvenex.dll's media-device file systems (FileSystemImagingWin32: WPD/MTP, FileSystemWmdWin32):
// media devices are not rebuilt. The stand-in device "Stand-in Device" shows the local folder named by
// GARVENEX_STANDIN_DEVICE (no device when unset): system URIs wpd://standin/..., human-readable ones
// wpd://Stand-in%20Device/..., and wmd://standin/... for WMD. The local file system does the work underneath.
#include "../common.h"

#include <sys/stat.h>

static const ustr HUMAN = u"Stand-in%20Device", SYSTEM = u"standin";

// The device's folder as a file URI ending with '/', "" when there is no device.
static ustr deviceFolderUri()
{
	const char* s = getenv("GARVENEX_STANDIN_DEVICE");
	struct stat st;
	if (!s || !*s || ::stat(s, &st) != 0 || !S_ISDIR(st.st_mode)) return ustr();
	ustr uri = pathToUri(s);
	return uri.back() == '/' ? uri : uri + u"/";
}

// from's prefix (case-insensitive, ending at '/' or the end) replaced by to; "" when the URI does not start with it.
static ustr swapPrefix(const ustr& sUri, const ustr& from, const ustr& to)
{
	ustr head = from.back() == '/' ? from.substr(0, from.size() - 1) : from;
	if (head.empty() || lower(sUri.substr(0, head.size())) != lower(head)) return ustr();
	ustr rest = sUri.substr(head.size());
	if (!rest.empty() && rest[0] != '/') return ustr();
	return (to.back() == '/' ? to.substr(0, to.size() - 1) : to) + (rest.empty() ? u"/" : rest);
}

struct DeviceFileSystem : IFileSystem
{
	ustr m_sRoot;
	explicit DeviceFileSystem(const ustr& sRoot) : m_sRoot(sRoot) {}

	std::vector<ustr> rootUris() override
	{
		if (deviceFolderUri().empty()) return {};
		return { m_sRoot };
	}

	// The file URI behind a device URI, "" (error set) when there is none.
	ustr local(const ustr& sUri)
	{
		ustr folder = deviceFolderUri(), uri = folder.empty() ? folder : swapPrefix(sUri, m_sRoot, folder);
		if (uri.empty()) setError("FileNotFoundError", sUri + u" is on no device");
		return uri;
	}

	void toDevice(FileInfo& info)
	{
		info.uri = swapPrefix(info.uri, deviceFolderUri(), m_sRoot);
		if (info.uri == m_sRoot) info.name = u"Stand-in Device";
	}

	bool stat(const ustr& sUri, FileInfo& info) override
	{
		ustr uri = local(sUri);
		if (uri.empty() || !localFileSystem()->stat(uri, info)) return false;
		toDevice(info);
		return true;
	}

	bool list(const ustr& sFolderUri, std::vector<FileInfo>& items) override
	{
		ustr uri = local(sFolderUri);
		size_t first = items.size();
		if (uri.empty() || !localFileSystem()->list(uri, items)) return false;
		for (size_t i = first; i < items.size(); i++) toDevice(items[i]);
		return true;
	}

	bool read(const ustr& sUri, std::string& bytes) override
	{
		ustr uri = local(sUri);
		return !uri.empty() && localFileSystem()->read(uri, bytes);
	}
};

// One registered file system per kind of root; the held reference keeps it across CleanupGlobalInstances.
static int registerRoot(const ustr& sRoot)
{
	static std::mutex s_mutex;
	static std::vector<DeviceFileSystem*> s_registered;
	std::lock_guard<std::mutex> lock(s_mutex);
	DeviceFileSystem* p = nullptr;
	for (DeviceFileSystem* q : s_registered) if (q->m_sRoot == sRoot) p = q;
	if (!p) s_registered.push_back(p = new DeviceFileSystem(sRoot));
	registerFileSystem(p);
	return 1;
}

EXPORT int GARVENEX_FileSystemIsImagingWin32Available() { return 1; }
EXPORT IFileSystem* GARVENEX_FileSystemCreateImagingWin32() { return new DeviceFileSystem(u"wpd://" + SYSTEM + u"/"); }
EXPORT IFileSystem* GARVENEX_FileSystemCreateWmdWin32() { return new DeviceFileSystem(u"wmd://" + SYSTEM + u"/"); }
EXPORT int GARVENEX_FileSystemRegisterWmdWin32ToFileSystemManager() { return registerRoot(u"wmd://" + SYSTEM + u"/"); }

EXPORT int GARVENEX_FileSystemRegisterImagingWin32ToFileSystemManager(int bUseHumanReadableURIs)
{
	return registerRoot(u"wpd://" + (bUseHumanReadableURIs ? HUMAN : SYSTEM) + u"/");
}

// A URI of the device in either form converts; another, or no device, gives NULL (or the URI when asked).
static char16_t* convert(const char16_t* sUri, const ustr& to, int bReturnOriginalUriOnError)
{
	ustr uri = U(sUri), out;
	if (!deviceFolderUri().empty())
		for (const ustr& from : { HUMAN, SYSTEM })
			if (out.empty()) out = swapPrefix(uri, u"wpd://" + from + u"/", u"wpd://" + to + u"/");
	if (out.empty() && bReturnOriginalUriOnError) out = uri;
	return out.empty() ? nullptr : dupW(out);
}

EXPORT char16_t* GARVENEX_FileSystemImagingWin32convertToSystemURI(const char16_t* sUri, int bReturnOriginalUriOnError)
{
	return convert(sUri, SYSTEM, bReturnOriginalUriOnError);
}

EXPORT char16_t* GARVENEX_FileSystemImagingWin32convertToHumanReadableURI(const char16_t* sUri, int bReturnOriginalUriOnError)
{
	return convert(sUri, HUMAN, bReturnOriginalUriOnError);
}
