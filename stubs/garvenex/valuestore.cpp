// Stands in for garvenex.dll's value stores (IValueStore): an XML store in memory or in a file (read with expat),
// sub-stores nested in it; a file store opened with Write or ReadWrite is saved on each change.
// File format: <ValueStore><Value name="n">text</Value><Store name="sub">...</Store></ValueStore>
#include "../common.h"

#include <charconv>
#include <cstring>
#include <expat.h>
#include <fstream>
#include <map>
#include <memory>

enum { ACCESS_READ = 1, ACCESS_WRITE = 2 };

struct VsNode
{
	std::map<std::string, std::string> values;                  // UTF-8 name to text
	std::map<std::string, std::unique_ptr<VsNode>> stores;
};

// The document: the root node and the file it is saved to ("" for an in-memory store).
struct VsDocument : IBase
{
	VsNode root;
	std::string sPath;
};

static std::mutex s_mutex;                                      // guards every document

struct ValueStore : IBase
{
	VsDocument* m_pDocument;                                    // one reference
	VsNode* m_pNode;
	bool m_bWrite;
	ValueStore(VsDocument* pDocument, VsNode* pNode, bool bWrite) : m_pDocument(pDocument), m_pNode(pNode), m_bWrite(bWrite) { pDocument->addRef(); }
	~ValueStore() { m_pDocument->release(); }
};

// ---- reading and writing the XML ----

struct VsParser
{
	std::vector<VsNode*> stack;
	std::string sName, sText;
	bool bInValue = false;
};

static std::string attribute(const char** attrs, const char* sName)
{
	for (int i = 0; attrs[i]; i += 2) if (!strcmp(attrs[i], sName)) return attrs[i + 1];
	return std::string();
}

static void XMLCALL onStart(void* pData, const char* sElement, const char** attrs)
{
	VsParser* p = (VsParser*)pData;
	if (p->stack.empty() || p->bInValue) return;
	if (!strcmp(sElement, "Store")) {
		auto& pStore = p->stack.back()->stores[attribute(attrs, "name")];
		if (!pStore) pStore.reset(new VsNode());
		p->stack.push_back(pStore.get());
	}
	else if (!strcmp(sElement, "Value")) {
		p->bInValue = true;
		p->sName = attribute(attrs, "name");
		p->sText.clear();
	}
}

static void XMLCALL onEnd(void* pData, const char* sElement)
{
	VsParser* p = (VsParser*)pData;
	if (p->bInValue && !strcmp(sElement, "Value")) {
		p->stack.back()->values[p->sName] = p->sText;
		p->bInValue = false;
	}
	else if (!strcmp(sElement, "Store") && p->stack.size() > 1) p->stack.pop_back();
}

static void XMLCALL onText(void* pData, const char* s, int n)
{
	VsParser* p = (VsParser*)pData;
	if (p->bInValue) p->sText.append(s, n);
}

static bool parse(const std::string& sXml, VsNode& root)
{
	VsParser parser;
	parser.stack.push_back(&root);
	XML_Parser x = XML_ParserCreate("UTF-8");
	XML_SetUserData(x, &parser);
	XML_SetElementHandler(x, onStart, onEnd);
	XML_SetCharacterDataHandler(x, onText);
	bool bOk = XML_Parse(x, sXml.data(), (int)sXml.size(), 1) == XML_STATUS_OK;
	XML_ParserFree(x);
	return bOk;
}

static std::string escape(const std::string& s)
{
	std::string out;
	for (char c : s) {
		if (c == '&') out += "&amp;";
		else if (c == '<') out += "&lt;";
		else if (c == '>') out += "&gt;";
		else if (c == '"') out += "&quot;";
		else if (c == '\r') out += "&#13;";
		else out += c;
	}
	return out;
}

static void write(std::ostream& out, const VsNode& node, const std::string& sIndent)
{
	for (auto& v : node.values) out << sIndent << "<Value name=\"" << escape(v.first) << "\">" << escape(v.second) << "</Value>\n";
	for (auto& s : node.stores) {
		out << sIndent << "<Store name=\"" << escape(s.first) << "\">\n";
		write(out, *s.second, sIndent + "\t");
		out << sIndent << "</Store>\n";
	}
}

static bool save(VsDocument* pDocument)
{
	if (pDocument->sPath.empty()) return true;
	std::ofstream out(pDocument->sPath, std::ios::binary | std::ios::trunc);
	if (!out) return false;
	out << "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<ValueStore>\n";
	write(out, pDocument->root, "\t");
	out << "</ValueStore>\n";
	return (bool)out;
}

// ---- values ----

static void store(ValueStore* p, const char16_t* sName, const std::string& sValue)
{
	if (!p) return;
	std::lock_guard<std::mutex> lock(s_mutex);
	p->m_pNode->values[toUtf8(U(sName))] = sValue;
	if (p->m_bWrite) save(p->m_pDocument);
}

static bool load(ValueStore* p, const char16_t* sName, std::string& sValue)
{
	if (!p) return false;
	std::lock_guard<std::mutex> lock(s_mutex);
	auto it = p->m_pNode->values.find(toUtf8(U(sName)));
	if (it == p->m_pNode->values.end()) return false;
	sValue = it->second;
	return true;
}

template <typename T> static T loadNumber(ValueStore* p, const char16_t* sName, T defValue)
{
	std::string s;
	T value;
	if (!load(p, sName, s)) return defValue;
	auto r = std::from_chars(s.data(), s.data() + s.size(), value);
	return r.ec == std::errc() ? value : defValue;
}

static std::string formatDouble(double f)
{
	char s[40];
	return std::string(s, std::to_chars(s, s + sizeof(s), f).ptr);
}

// ---- exports ----

EXPORT ValueStore* GARVENEX_OpenEmptyXmlValueStore()
{
	VsDocument* pDocument = new VsDocument();
	ValueStore* p = new ValueStore(pDocument, &pDocument->root, true);
	pDocument->release();
	return p;
}

EXPORT ValueStore* GARVENEX_OpenValueStore(const char16_t* sUri, int access)
{
	clearError();
	std::string sPath, sXml;
	if (!pathOf(U(sUri), sPath)) return nullptr;
	bool bRead = readFile(sPath, sXml);
	if (!bRead && !(access & ACCESS_WRITE)) {
		setErrno(sPath);
		return nullptr;
	}
	VsDocument* pDocument = new VsDocument();
	pDocument->sPath = sPath;
	bool bOk = bRead ? sXml.empty() || parse(sXml, pDocument->root) : save(pDocument);
	if (!bOk) {
		if (bRead) setError("FileCorruptedError", fromUtf8(sPath + ": not a value store"));
		else setErrno(sPath);
		pDocument->release();
		return nullptr;
	}
	ValueStore* p = new ValueStore(pDocument, &pDocument->root, (access & ACCESS_WRITE) != 0);
	pDocument->release();
	return p;
}

EXPORT ValueStore* GARVENEX_OpenSubValueStore(ValueStore* pParent, const char16_t* sName, int access)
{
	if (!pParent) return nullptr;
	std::lock_guard<std::mutex> lock(s_mutex);
	auto& pNode = pParent->m_pNode->stores[toUtf8(U(sName))];
	if (!pNode) {
		if (!(access & ACCESS_WRITE)) {
			pParent->m_pNode->stores.erase(toUtf8(U(sName)));
			return nullptr;
		}
		pNode.reset(new VsNode());
		save(pParent->m_pDocument);
	}
	return new ValueStore(pParent->m_pDocument, pNode.get(), (access & ACCESS_WRITE) != 0);
}

EXPORT void GARVENEX_ValueStoreStoreString(ValueStore* p, const char16_t* sName, const char16_t* sValue) { store(p, sName, toUtf8(U(sValue))); }
EXPORT void GARVENEX_ValueStoreStoreInt(ValueStore* p, const char16_t* sName, int nValue) { store(p, sName, std::to_string(nValue)); }
EXPORT void GARVENEX_ValueStoreStoreDouble(ValueStore* p, const char16_t* sName, double fValue) { store(p, sName, formatDouble(fValue)); }
EXPORT void GARVENEX_ValueStoreStoreBool(ValueStore* p, const char16_t* sName, int bValue) { store(p, sName, bValue ? "true" : "false"); }

EXPORT char16_t* GARVENEX_ValueStoreLoadString(ValueStore* p, const char16_t* sName, const char16_t* sDefault)
{
	std::string s;
	if (load(p, sName, s)) return dupW8(s);
	return sDefault ? dupW(U(sDefault)) : nullptr;
}

EXPORT int GARVENEX_ValueStoreLoadInt(ValueStore* p, const char16_t* sName, int defValue) { return loadNumber(p, sName, defValue); }
EXPORT double GARVENEX_ValueStoreLoadDouble(ValueStore* p, const char16_t* sName, double defValue) { return loadNumber(p, sName, defValue); }

EXPORT int GARVENEX_ValueStoreLoadBool(ValueStore* p, const char16_t* sName, int defValue)
{
	std::string s;
	if (!load(p, sName, s)) return defValue ? 1 : 0;
	return s == "true" || s == "1";
}

EXPORT StringEnum* GARVENEX_ValueStoreGetValueNameEnum(ValueStore* p)
{
	if (!p) return nullptr;
	std::lock_guard<std::mutex> lock(s_mutex);
	StringEnum* e = new StringEnum();
	for (auto& v : p->m_pNode->values) e->m_items.push_back(fromUtf8(v.first));
	return e;
}

EXPORT char16_t* GARVENEX_ValueStoreGetValueNameEnumGetNext(StringEnum* e)
{
	return e ? e->nextRaw() : nullptr;
}
