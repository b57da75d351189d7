// Stands in for garvenex.dll's FileWatcher (win32: ReadDirectoryChangesW): inotify, read on a thread of the
// watcher's own, which calls the listeners (Created, Deleted, Changed; Renamed from paired IN_MOVED_FROM and
// IN_MOVED_TO). Subfolders are watched when asked, new ones too. Releasing the watcher ends and joins the thread.
#include "../common.h"

#include <algorithm>
#include <cerrno>
#include <cstring>
#include <dirent.h>
#include <map>
#include <poll.h>
#include <sys/eventfd.h>
#include <sys/inotify.h>
#include <thread>
#include <unistd.h>

enum { CREATED = 1, DELETED = 2, CHANGED = 3 };
typedef void (*ChangedCallback)(const char16_t* sUri, int type);
typedef void (*RenamedCallback)(const char16_t* sUri, const char16_t* sNewUri);
struct WatchListener { ChangedCallback changed; RenamedCallback renamed; };

static const uint32_t MASK = IN_CREATE | IN_DELETE | IN_MODIFY | IN_ATTRIB | IN_MOVED_FROM | IN_MOVED_TO | IN_ONLYDIR;

struct Watch { std::string path; bool recursive; };

struct FileWatcher : IBase
{
	int m_fd = inotify_init1(IN_CLOEXEC | IN_NONBLOCK), m_stopFd = eventfd(0, EFD_CLOEXEC);
	std::recursive_mutex m_mutex;               // the watches and listeners; held while the listeners are called
	std::map<int, Watch> m_watches;
	std::vector<WatchListener*> m_listeners;
	std::thread m_thread{ [this] { run(); } };

	~FileWatcher()
	{
		uint64_t one = 1;
		if (write(m_stopFd, &one, sizeof(one)) == sizeof(one)) m_thread.join();
		else m_thread.detach();
		close(m_fd);
		close(m_stopFd);
		for (WatchListener* p : m_listeners) delete p;
	}

	bool add(const std::string& sPath, bool bRecursive)
	{
		std::lock_guard<std::recursive_mutex> lock(m_mutex);
		int wd = inotify_add_watch(m_fd, sPath.c_str(), MASK);
		if (wd < 0) { setErrno(sPath); return false; }
		Watch& w = m_watches[wd];
		w.path = sPath;
		w.recursive = w.recursive || bRecursive;
		DIR* d = bRecursive ? opendir(sPath.c_str()) : nullptr;
		while (dirent* e = d ? readdir(d) : nullptr)
			if (e->d_type == DT_DIR && strcmp(e->d_name, ".") != 0 && strcmp(e->d_name, "..") != 0) add(sPath + "/" + e->d_name, true);
		if (d) closedir(d);
		return true;
	}

	void clear()
	{
		std::lock_guard<std::recursive_mutex> lock(m_mutex);
		for (auto& kv : m_watches) inotify_rm_watch(m_fd, kv.first);
		m_watches.clear();
	}

	// A listener removed by an earlier callback is not called.
	void notify(const std::string& sPath, bool bDir, int nType, const std::string& sNewPath = "")
	{
		ustr uri = pathToUri(bDir ? sPath + "/" : sPath), newUri = pathToUri(bDir ? sNewPath + "/" : sNewPath);
		std::vector<WatchListener*> listeners = m_listeners;
		for (WatchListener* p : listeners) {
			if (std::find(m_listeners.begin(), m_listeners.end(), p) == m_listeners.end()) continue;
			if (sNewPath.empty()) p->changed(uri.c_str(), nType);
			else p->renamed(uri.c_str(), newUri.c_str());
		}
	}

	// Watches of a folder moved away end; those of a folder renamed inside follow it.
	void moveWatches(const std::string& sFrom, const std::string& sTo)
	{
		for (auto it = m_watches.begin(); it != m_watches.end();) {
			std::string& p = it->second.path;
			if (p != sFrom && p.compare(0, sFrom.size() + 1, sFrom + "/") != 0) { ++it; continue; }
			if (!sTo.empty()) { p = sTo + p.substr(sFrom.size()); ++it; }
			else { inotify_rm_watch(m_fd, it->first); it = m_watches.erase(it); }
		}
	}

	void run()
	{
		alignas(inotify_event) char buf[16384];
		std::string fromPath;                   // a move seen, waiting for its pair
		uint32_t fromCookie = 0;
		bool fromDir = false;
		for (;;) {
			pollfd fds[2] = { { m_fd, POLLIN, 0 }, { m_stopFd, POLLIN, 0 } };
			int n = poll(fds, 2, fromPath.empty() ? -1 : 20);
			if (fds[1].revents || (n < 0 && errno != EINTR)) return;
			if (n < 0) continue;                // Mono's GC signals the thread once it has called into C#
			std::lock_guard<std::recursive_mutex> lock(m_mutex);
			if (n == 0) {                       // moved out of the watched folders
				moveWatches(fromPath, "");
				notify(fromPath, fromDir, DELETED);
				fromPath.clear();
				continue;
			}
			ssize_t len = read(m_fd, buf, sizeof(buf));
			for (ssize_t pos = 0; pos < len;) {
				inotify_event* e = (inotify_event*)(buf + pos);
				pos += sizeof(inotify_event) + e->len;
				auto it = m_watches.find(e->wd);
				if (e->mask & IN_IGNORED) { if (it != m_watches.end()) m_watches.erase(it); continue; }
				if (it == m_watches.end() || e->len == 0) continue;
				std::string path = it->second.path + "/" + e->name;
				bool dir = e->mask & IN_ISDIR, recursive = it->second.recursive;
				if (!fromPath.empty() && !((e->mask & IN_MOVED_TO) && e->cookie == fromCookie)) {
					moveWatches(fromPath, "");
					notify(fromPath, fromDir, DELETED);
					fromPath.clear();
				}
				if (e->mask & IN_MOVED_FROM) { fromPath = path; fromCookie = e->cookie; fromDir = dir; }
				else if ((e->mask & IN_MOVED_TO) && !fromPath.empty()) {
					moveWatches(fromPath, path);
					notify(fromPath, dir, 0, path);
					fromPath.clear();
				}
				else if (e->mask & (IN_CREATE | IN_MOVED_TO)) {
					if (dir && recursive) add(path, true);
					notify(path, dir, CREATED);
				}
				else if (e->mask & IN_DELETE) notify(path, dir, DELETED);
				else notify(path, dir, CHANGED);
			}
		}
	}
};

EXPORT FileWatcher* GARVENEX_FileWatcherCreateWin32()
{
	return new FileWatcher();
}

EXPORT int GARVENEX_FileWatcherAddUri(FileWatcher* p, const char16_t* sFolderUri, int bWithSubdirs)
{
	clearError();
	std::string path;
	return p && pathOf(U(sFolderUri), path) ? p->add(path, bWithSubdirs) : 0;
}

// A folder that cannot be watched gives no instance (error set).
EXPORT FileWatcher* GARVENEX_FileWatcherCreateWithUriWin32(const char16_t* sFolderUri, int bWithSubdirs)
{
	FileWatcher* p = new FileWatcher();
	if (GARVENEX_FileWatcherAddUri(p, sFolderUri, bWithSubdirs)) return p;
	delete p;
	return nullptr;
}

EXPORT int GARVENEX_FileWatcherClear(FileWatcher* p)
{
	if (!p) return 0;
	p->clear();
	return 1;
}

EXPORT WatchListener* GARVENEX_FileWatcherAddListener(FileWatcher* p, ChangedCallback changed, RenamedCallback renamed)
{
	if (!p || !changed || !renamed) return nullptr;
	std::lock_guard<std::recursive_mutex> lock(p->m_mutex);
	p->m_listeners.push_back(new WatchListener{ changed, renamed });
	return p->m_listeners.back();
}

// Waits for a callback under way: after this the listener's delegates are not called again.
EXPORT void* GARVENEX_FileWatcherRemoveListener(FileWatcher* p, WatchListener* pListener)
{
	if (!p) return nullptr;
	std::lock_guard<std::recursive_mutex> lock(p->m_mutex);
	auto it = std::find(p->m_listeners.begin(), p->m_listeners.end(), pListener);
	if (it != p->m_listeners.end()) { delete *it; p->m_listeners.erase(it); }
	return nullptr;
}
