// Stands in for garvenex.dll's memory blocks (Garvenex.MemoryBlock) and its allocation tracker
// (AllocationTracker.Init): each block's allocation and release call the registered callbacks with its size.
#include "../common.h"

#include <cstring>

typedef void (*MemoryCallback)(uint32_t nBytes, void* pUserData);

static std::mutex s_trackerMutex;
static MemoryCallback s_onAlloc = nullptr, s_onFree = nullptr;
static void* s_pTrackerUserData = nullptr;

// Utils.CleanupGlobalInstances drops the callbacks.
static const bool s_bCleanupRegistered = (registerCleanup([] {
	std::lock_guard<std::mutex> lock(s_trackerMutex);
	s_onAlloc = s_onFree = nullptr;
	s_pTrackerUserData = nullptr;
}), true);

static void track(bool bAlloc, size_t nBytes)
{
	MemoryCallback fn;
	void* pUserData;
	{
		std::lock_guard<std::mutex> lock(s_trackerMutex);
		fn = bAlloc ? s_onAlloc : s_onFree;
		pUserData = s_pTrackerUserData;
	}
	if (fn) fn((uint32_t)nBytes, pUserData);
}

struct MemoryBlock : IBase
{
	std::string m_data;
	explicit MemoryBlock(std::string data) : m_data(std::move(data)) { track(true, m_data.size()); }
	~MemoryBlock() { track(false, m_data.size()); }
};

EXPORT int GARVENEX_AllocationTracker_Init(MemoryCallback onAlloc, MemoryCallback onFree, void* pUserData)
{
	std::lock_guard<std::mutex> lock(s_trackerMutex);
	s_onAlloc = onAlloc;
	s_onFree = onFree;
	s_pTrackerUserData = pUserData;
	return 1;
}

EXPORT MemoryBlock* GARVENEX_MemoryBlock_create()
{
	return new MemoryBlock(std::string());
}

EXPORT MemoryBlock* GARVENEX_MemoryBlock_create1(const char* pData, int32_t nLength)
{
	return new MemoryBlock((pData && nLength > 0) ? std::string(pData, nLength) : std::string());
}

// Copies the bytes into the buffer (Size bytes long) and answers their count.
EXPORT int32_t GARVENEX_MemoryBlock_getData(MemoryBlock* p, char* pBuffer)
{
	if (!p) return 0;
	if (pBuffer) memcpy(pBuffer, p->m_data.data(), p->m_data.size());
	return (int32_t)p->m_data.size();
}

EXPORT const char* GARVENEX_MemoryBlock_getRawData(MemoryBlock* p)
{
	return (p && !p->m_data.empty()) ? p->m_data.data() : nullptr;
}

EXPORT int32_t GARVENEX_MemoryBlock_getSize(MemoryBlock* p)
{
	return p ? (int32_t)p->m_data.size() : 0;
}
