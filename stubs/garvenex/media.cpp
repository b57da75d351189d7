// Stands in for garvenex.dll's audio system (Garvenex.Media): audio hardware is not rebuilt.
// Three stand-in input devices (a default microphone, a line in and a loopback of the speakers) that record
// silence, with the state, volume and formats their calls set; recordable apps are real processes (names from
// /proc) made recordable on request, with volume and mute kept; listeners are called from the thread that
// makes the change.
#include "../common.h"

#include <algorithm>
#include <cmath>
#include <map>
#include <unistd.h>

enum { STATE_STOPPED = 0, STATE_RUNNING = 1, STATE_PAUSED = 2 };
enum { API_WASAPI = 2, API_APP_RECORDING = 3 };
enum { PROCESS_ADDED = 0, PROCESS_REMOVED = 1, PROCESS_VOLUME = 3 };

typedef void (*DeviceListCallback)(int nChangeTypes);
typedef void (*ActiveSessionsCallback)(const char16_t* sDeviceId, int bNewValue);
typedef void (*ProcessCallback)(int nProcessId, int nChangeType);

struct Listener
{
	DeviceListCallback deviceList;
	ActiveSessionsCallback activeSessions;
	ProcessCallback process;
};

static std::mutex s_mutex;                  // guards every device, app and listener below
static std::vector<Listener*> s_listeners;

static std::vector<Listener> listenersCopy()
{
	std::lock_guard<std::mutex> lock(s_mutex);
	std::vector<Listener> out;
	for (Listener* p : s_listeners) out.push_back(*p);
	return out;
}

static void notifyProcess(int nPid, int nChangeType)
{
	for (const Listener& l : listenersCopy())
		if (l.process) l.process(nPid, nChangeType);
}

static void notifyActiveSessions(const ustr& sDeviceId, bool bActive)
{
	for (const Listener& l : listenersCopy())
		if (l.activeSessions) l.activeSessions(sDeviceId.c_str(), bActive ? 1 : 0);
}

// ---- formats ----

struct AudioFormat : IBase
{
	int m_nSampleRate, m_nBits, m_nChannels;
	AudioFormat(int nSampleRate, int nBits, int nChannels) : m_nSampleRate(nSampleRate), m_nBits(nBits), m_nChannels(nChannels) {}
};

static const int s_sampleRates[] = { 8000, 11025, 16000, 22050, 32000, 44100, 48000, 88200, 96000 };

// ---- devices ----

struct Device : IBase
{
	ustr m_sName, m_sId;
	bool m_bLoopBack, m_bDefault;
	int m_nMediaAPI;
	bool m_bOpened = false;
	int m_nState = STATE_STOPPED;
	double m_fVolume = 1.0;
	Device(const ustr& sName, const ustr& sId, bool bLoopBack, bool bDefault, int nMediaAPI)
		: m_sName(sName), m_sId(sId), m_bLoopBack(bLoopBack), m_bDefault(bDefault), m_nMediaAPI(nMediaAPI) {}
};

// The stand-in hardware lives for the process: releases are ignored.
struct StaticDevice : Device
{
	using Device::Device;
	void addRef() override {}
	void release() override {}
};

static StaticDevice s_devices[] = {
	{ u"Stand-in Microphone", u"standin:microphone", false, true, API_WASAPI },
	{ u"Stand-in Line In", u"standin:line-in", false, false, API_WASAPI },
	{ u"Stand-in Speakers (loopback)", u"standin:speakers-loopback", true, true, API_WASAPI },
};
static const int DEVICE_COUNT = sizeof(s_devices) / sizeof(s_devices[0]);

// Moves a device to a state; a device has an active session while it records.
static void setState(Device* p, int nState)
{
	bool bWasActive, bActive;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		bWasActive = p->m_nState == STATE_RUNNING;
		p->m_nState = nState;
		bActive = nState == STATE_RUNNING;
	}
	if (bActive != bWasActive) notifyActiveSessions(p->m_sId, bActive);
}

EXPORT int GARVENEX_MEDIA_System_GetAudioInDeviceCount()
{
	return DEVICE_COUNT;
}

EXPORT Device* GARVENEX_MEDIA_System_GetAudioIn(int nIndex)
{
	return nIndex >= 0 && nIndex < DEVICE_COUNT ? &s_devices[nIndex] : nullptr;
}

EXPORT Device* GARVENEX_MEDIA_System_GetAudioInSystemDefault()
{
	return &s_devices[0];
}

EXPORT Device* GARVENEX_MEDIA_System_GetAudioInLoopBackDefault()
{
	return &s_devices[2];
}

EXPORT StringObject* GARVENEX_MEDIA_AudioInDevice_GetName(Device* p)
{
	return p ? new StringObject(p->m_sName) : nullptr;
}

EXPORT StringObject* GARVENEX_MEDIA_AudioInDevice_GetDeviceId(Device* p)
{
	return p ? new StringObject(p->m_sId) : nullptr;
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_IsOpened(Device* p)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	return p && p->m_bOpened ? 1 : 0;
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_IsLoopBack(Device* p)
{
	return p && p->m_bLoopBack ? 1 : 0;
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_IsDefaultDevice(Device* p)
{
	return p && p->m_bDefault ? 1 : 0;
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_GetMediaAPI(Device* p)
{
	return p ? p->m_nMediaAPI : -1;
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_Open(Device* p, AudioFormat* pFormat)
{
	clearError();
	if (!p) return;
	if (!pFormat) { setError("AudioDeviceError", u"Open needs an audio format"); return; }
	std::lock_guard<std::mutex> lock(s_mutex);
	p->m_bOpened = true;
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_Close(Device* p)
{
	if (!p) return;
	setState(p, STATE_STOPPED);
	std::lock_guard<std::mutex> lock(s_mutex);
	p->m_bOpened = false;
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_StartRecording(Device* p)
{
	clearError();
	if (!p) return;
	bool bOpened;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		bOpened = p->m_bOpened;
	}
	if (!bOpened) { setError("AudioDeviceError", p->m_sName + u" is not open"); return; }
	setState(p, STATE_RUNNING);
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_PauseRecording(Device* p)
{
	if (!p) return;
	bool bRunning;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		bRunning = p->m_nState == STATE_RUNNING;
	}
	if (bRunning) setState(p, STATE_PAUSED);
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_StopRecording(Device* p)
{
	if (p) setState(p, STATE_STOPPED);
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_GetState(Device* p)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	return p ? p->m_nState : -1;
}

EXPORT double GARVENEX_MEDIA_AudioInDevice_GetVolume(Device* p)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	return p ? p->m_fVolume : 0;
}

EXPORT void GARVENEX_MEDIA_AudioInDevice_SetVolume(Device* p, double fVolume)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	if (p) p->m_fVolume = std::min(1.0, std::max(0.0, fVolume));
}

// The stand-in records silence.
EXPORT double GARVENEX_MEDIA_AudioInDevice_GetCurrentPeakVolume(Device* p)
{
	return 0;
}

EXPORT int GARVENEX_MEDIA_AudioInDevice_HasActiveSessions(Device* p)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	return p && p->m_nState == STATE_RUNNING ? 1 : 0;
}

// The nearest supported rate, 1..4 bytes a sample, 1..2 channels.
EXPORT AudioFormat* GARVENEX_MEDIA_AudioInDevice_FindBestFittingAudioFormat(Device* p, int nSampleRate, int nBytesPerSample, int nChannels)
{
	if (!p) return nullptr;
	int nBest = s_sampleRates[0];
	for (int nRate : s_sampleRates)
		if (std::abs((long)nRate - nSampleRate) < std::abs((long)nBest - nSampleRate)) nBest = nRate;
	return new AudioFormat(nBest, 8 * std::min(4, std::max(1, nBytesPerSample)), std::min(2, std::max(1, nChannels)));
}

EXPORT int GARVENEX_MEDIA_AudioFormat_GetSampleRate(AudioFormat* p)
{
	return p ? p->m_nSampleRate : 0;
}

EXPORT int GARVENEX_MEDIA_AudioFormat_GetBits(AudioFormat* p)
{
	return p ? p->m_nBits : 0;
}

EXPORT int GARVENEX_MEDIA_AudioFormat_GetChannels(AudioFormat* p)
{
	return p ? p->m_nChannels : 0;
}

// ---- recordable apps: real processes ----

static bool processExists(int nPid)
{
	return nPid > 0 && access(("/proc/" + std::to_string(nPid)).c_str(), F_OK) == 0;
}

struct AudioProcess : IBase
{
	int m_nPid;
	double m_fVolume = 1.0;
	bool m_bMuted = false;
	explicit AudioProcess(int nPid) : m_nPid(nPid) {}
};

static std::map<int, AudioProcess*> s_apps;         // one reference each

EXPORT int GARVENEX_MEDIA_System_IsAppRecordingSupported()
{
	return 1;
}

EXPORT AudioProcess* GARVENEX_MEDIA_System_GetRecordableAppByProcessId(int nPid, int bCreateIfNotExist)
{
	AudioProcess* p = nullptr;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		auto it = s_apps.find(nPid);
		if (it != s_apps.end()) { it->second->addRef(); return it->second; }
		if (!bCreateIfNotExist || !processExists(nPid)) return nullptr;
		p = new AudioProcess(nPid);
		s_apps[nPid] = p;
		p->addRef();
	}
	notifyProcess(nPid, PROCESS_ADDED);
	return p;
}

// The recordable apps whose process still runs; those that ended are removed.
EXPORT ObjectEnum* GARVENEX_MEDIA_System_GetRecordableApps()
{
	ObjectEnum* pEnum = new ObjectEnum();
	std::vector<int> ended;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		for (auto it = s_apps.begin(); it != s_apps.end();) {
			if (processExists(it->first)) { it->second->addRef(); pEnum->m_items.push_back(it->second); ++it; }
			else { ended.push_back(it->first); it->second->release(); it = s_apps.erase(it); }
		}
	}
	for (int nPid : ended) notifyProcess(nPid, PROCESS_REMOVED);
	return pEnum;
}

EXPORT IBase* GARVENEX_MEDIA_System_GetNextRecordableApp(ObjectEnum* p)
{
	return p ? p->next() : nullptr;
}

EXPORT int GARVENEX_MEDIA_AudioProcess_GetId(AudioProcess* p)
{
	return p ? p->m_nPid : 0;
}

EXPORT int GARVENEX_MEDIA_AudioProcess_GetMediaProcessId(AudioProcess* p)
{
	return p ? p->m_nPid : 0;
}

EXPORT StringObject* GARVENEX_MEDIA_AudioProcess_GetExeName(AudioProcess* p)
{
	if (!p) return nullptr;
	std::string s = processExe(p->m_nPid);
	return new StringObject(fromUtf8(s.empty() ? processName(p->m_nPid) : s.substr(s.rfind('/') + 1)));
}

EXPORT StringObject* GARVENEX_MEDIA_AudioProcess_GetExePath(AudioProcess* p)
{
	std::string s = p ? processExe(p->m_nPid) : "";
	return s.empty() ? nullptr : new StringObject(fromUtf8(s));
}

// No icon of its own: the C# falls back to the executable.
EXPORT StringObject* GARVENEX_MEDIA_AudioProcess_GetIconPath(AudioProcess* p)
{
	return nullptr;
}

EXPORT StringObject* GARVENEX_MEDIA_AudioProcess_GetDisplayName(AudioProcess* p)
{
	return p ? new StringObject(fromUtf8(processName(p->m_nPid))) : nullptr;
}

// A session is active while its process runs, expired after.
EXPORT int GARVENEX_MEDIA_AudioProcess_GetState(AudioProcess* p)
{
	return !p ? -2 : processExists(p->m_nPid) ? 1 : -1;
}

EXPORT int GARVENEX_MEDIA_AudioProcess_HasActiveSessions(AudioProcess* p)
{
	return p && processExists(p->m_nPid) ? 1 : 0;
}

EXPORT double GARVENEX_MEDIA_AudioProcess_GetVolume(AudioProcess* p, uint8_t* pbIsMuted, double fDefault)
{
	if (!p || !processExists(p->m_nPid)) return fDefault;
	std::lock_guard<std::mutex> lock(s_mutex);
	if (pbIsMuted) *pbIsMuted = p->m_bMuted ? 1 : 0;
	return p->m_fVolume;
}

EXPORT int GARVENEX_MEDIA_AudioProcess_SetVolume(AudioProcess* p, double fVolume, int bIsMuted)
{
	if (!p || !processExists(p->m_nPid)) return 0;
	bool bChanged;
	{
		std::lock_guard<std::mutex> lock(s_mutex);
		fVolume = std::min(1.0, std::max(0.0, fVolume));
		bChanged = fVolume != p->m_fVolume || (bIsMuted != 0) != p->m_bMuted;
		p->m_fVolume = fVolume;
		p->m_bMuted = bIsMuted != 0;
	}
	if (bChanged) notifyProcess(p->m_nPid, PROCESS_VOLUME);
	return 1;
}

EXPORT Device* GARVENEX_MEDIA_AudioProcess_CreateAppRecorder(AudioProcess* p, int bIncludeProcessTree)
{
	if (!p || !processExists(p->m_nPid)) return nullptr;
	ustr sPid = fromUtf8(std::to_string(p->m_nPid));
	return new Device(fromUtf8(processName(p->m_nPid)) + u" (app " + sPid + u")", u"app:" + sPid, false, false, API_APP_RECORDING);
}

// The stand-in apps play silence.
EXPORT double GARVENEX_MEDIA_AudioProcess_GetCurrentPeakVolume(AudioProcess* p)
{
	return 0;
}

// The stand-in has no windows.
EXPORT void* GARVENEX_MEDIA_AudioProcess_GetMainWindowHandle(AudioProcess* p)
{
	return nullptr;
}

// ---- listeners ----

EXPORT Listener* GARVENEX_MEDIA_System_AddAudioSystemListener(DeviceListCallback deviceList, ActiveSessionsCallback activeSessions, ProcessCallback process)
{
	Listener* p = new Listener{ deviceList, activeSessions, process };
	std::lock_guard<std::mutex> lock(s_mutex);
	s_listeners.push_back(p);
	return p;
}

EXPORT int GARVENEX_MEDIA_System_RemoveAudioSystemListener(Listener* p)
{
	std::lock_guard<std::mutex> lock(s_mutex);
	auto it = std::find(s_listeners.begin(), s_listeners.end(), p);
	if (it == s_listeners.end()) return 0;
	s_listeners.erase(it);
	delete p;
	return 1;
}

// Utils.CleanupGlobalInstances: the recordable apps and the listeners are dropped, the devices closed.
static const bool s_bCleanupRegistered = (registerCleanup([] {
	std::lock_guard<std::mutex> lock(s_mutex);
	for (auto& app : s_apps) app.second->release();
	s_apps.clear();
	for (Listener* p : s_listeners) delete p;
	s_listeners.clear();
	for (Device& d : s_devices) { d.m_bOpened = false; d.m_nState = STATE_STOPPED; d.m_fVolume = 1.0; }
}), true);
