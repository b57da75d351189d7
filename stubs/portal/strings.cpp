// Stands in for portal.dll's string release: strings it returns are malloc'd UTF-16 buffers.
#include "../common.h"

EXPORT void PORTAL_ReleaseString(char16_t* p)
{
	free(p);
}
