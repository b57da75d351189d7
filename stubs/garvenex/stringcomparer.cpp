// Stands in for garvenex.dll's string comparers (Garvenex.StringComparer): type 0 ordinal, 1 ignoring case,
// 2 natural (digit runs compared by value, letters ignoring case: "file2" before "file10").
#include "../common.h"

struct StringComparerObject : IBase
{
	int m_nType;
	explicit StringComparerObject(int nType) : m_nType(nType) {}
};

static int sign(int n)
{
	return n < 0 ? -1 : n > 0 ? 1 : 0;
}

static bool isDigit(char16_t c)
{
	return c >= '0' && c <= '9';
}

static int compareNatural(const ustr& a, const ustr& b)
{
	size_t i = 0, j = 0;
	while (i < a.size() && j < b.size()) {
		if (isDigit(a[i]) && isDigit(b[j])) {
			while (i < a.size() && a[i] == '0') i++;   // leading zeros do not count
			while (j < b.size() && b[j] == '0') j++;
			size_t i0 = i, j0 = j;
			while (i < a.size() && isDigit(a[i])) i++;
			while (j < b.size() && isDigit(b[j])) j++;
			if (i - i0 != j - j0) return i - i0 < j - j0 ? -1 : 1;   // more digits, larger value
			int n = a.compare(i0, i - i0, b, j0, j - j0);
			if (n) return sign(n);
			continue;
		}
		char16_t ca = lower(ustr(1, a[i]))[0], cb = lower(ustr(1, b[j]))[0];
		if (ca != cb) return ca < cb ? -1 : 1;
		i++, j++;
	}
	return (i < a.size()) - (j < b.size());
}

EXPORT StringComparerObject* GARVENEX_StringComparer_CreateComparer(int32_t nType)
{
	return (nType >= 0 && nType <= 2) ? new StringComparerObject(nType) : nullptr;
}

EXPORT int GARVENEX_StringComparer_Compare(StringComparerObject* p, const char16_t* s1, const char16_t* s2)
{
	if (!p) return 0;
	ustr a = U(s1), b = U(s2);
	switch (p->m_nType) {
	case 0: return sign(a.compare(b));
	case 1: return sign(lower(a).compare(lower(b)));
	default: return compareNatural(a, b);
	}
}
