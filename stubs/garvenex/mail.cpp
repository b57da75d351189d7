// Stands in for garvenex.dll's mail (IMAIL, the mail manager): the mail client is a host program, so the stand-in
// client is always available and Send writes the composed message as an RFC 5322 .eml file (note as text body,
// attachments as base64 MIME parts) into the outbox: $GARVENEX_MAIL_OUTBOX, default $TMPDIR/garvenex-outbox.
#include "../common.h"

#include <ctime>
#include <pwd.h>
#include <sstream>
#include <unistd.h>

struct Mail : IBase
{
	std::mutex m_mutex;
	std::string m_sSubject, m_sNote;
	std::vector<std::string> m_to, m_cc, m_bcc, m_attachments;   // UTF-8; attachments are paths
};

static std::string base64(const std::string& s, size_t nLine)
{
	static const char* B64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
	std::string out;
	for (size_t i = 0; i < s.size(); i += 3) {
		uint32_t n = (unsigned char)s[i] << 16;
		if (i + 1 < s.size()) n |= (unsigned char)s[i + 1] << 8;
		if (i + 2 < s.size()) n |= (unsigned char)s[i + 2];
		out += B64[n >> 18];
		out += B64[(n >> 12) & 63];
		out += i + 1 < s.size() ? B64[(n >> 6) & 63] : '=';
		out += i + 2 < s.size() ? B64[n & 63] : '=';
		if (nLine && (i / 3 + 1) % (nLine / 4) == 0 && i + 3 < s.size()) out += "\r\n";
	}
	return out;
}

// A header value: as it is when printable ASCII, else an RFC 2047 encoded word.
static std::string headerValue(const std::string& s)
{
	for (unsigned char c : s)
		if (c < 0x20 || c >= 0x7F) return "=?UTF-8?B?" + base64(s, 0) + "?=";
	return s;
}

static std::string join(const std::vector<std::string>& items)
{
	std::string s;
	for (const std::string& item : items) s += (s.empty() ? "" : ", ") + headerValue(item);
	return s;
}

static std::string crlf(const std::string& s)
{
	std::string out;
	for (char c : s) {
		if (c == '\n' && (out.empty() || out.back() != '\r')) out += '\r';
		out += c;
	}
	return out;
}

static std::string rfc5322Date(time_t t)
{
	static const char* DAYS[] = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
	static const char* MONTHS[] = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };
	struct tm tm;
	gmtime_r(&t, &tm);
	char s[64];
	snprintf(s, sizeof(s), "%s, %02d %s %d %02d:%02d:%02d +0000", DAYS[tm.tm_wday], tm.tm_mday, MONTHS[tm.tm_mon], tm.tm_year + 1900, tm.tm_hour, tm.tm_min, tm.tm_sec);
	return s;
}

static int add(Mail* p, std::string Mail::*psField, std::vector<std::string> Mail::*pList, const std::string& s)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	if (psField) p->*psField = s;
	else (p->*pList).push_back(s);
	return 1;
}

EXPORT int GARVENEX_IsMailerAvailable()
{
	return 1;
}

EXPORT Mail* GARVENEX_CreateMail()
{
	return new Mail();
}

EXPORT int GARVENEX_IMAIL_clear(Mail* p)
{
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	p->m_sSubject.clear();
	p->m_sNote.clear();
	p->m_to.clear(); p->m_cc.clear(); p->m_bcc.clear(); p->m_attachments.clear();
	return 1;
}

EXPORT int GARVENEX_IMAIL_setSubject(Mail* p, const char16_t* s) { return add(p, &Mail::m_sSubject, nullptr, toUtf8(U(s))); }
EXPORT int GARVENEX_IMAIL_setNote(Mail* p, const char16_t* s) { return add(p, &Mail::m_sNote, nullptr, toUtf8(U(s))); }
EXPORT int GARVENEX_IMAIL_addTORecipient(Mail* p, const char16_t* s) { return add(p, nullptr, &Mail::m_to, toUtf8(U(s))); }
EXPORT int GARVENEX_IMAIL_addCCRecipient(Mail* p, const char16_t* s) { return add(p, nullptr, &Mail::m_cc, toUtf8(U(s))); }
EXPORT int GARVENEX_IMAIL_addBCCRecipient(Mail* p, const char16_t* s) { return add(p, nullptr, &Mail::m_bcc, toUtf8(U(s))); }
EXPORT int GARVENEX_IMAIL_addAttachmentFile(Mail* p, const char16_t* s) { return add(p, nullptr, &Mail::m_attachments, toUtf8(U(s))); }

EXPORT int GARVENEX_IMAIL_addAttachmentFileUri(Mail* p, const char16_t* sUri)
{
	std::string sPath = uriToPath(U(sUri));
	return add(p, nullptr, &Mail::m_attachments, sPath.empty() ? toUtf8(U(sUri)) : sPath);
}

EXPORT int GARVENEX_IMAIL_send(Mail* p)
{
	clearError();
	if (!p) return 0;
	std::lock_guard<std::mutex> lock(p->m_mutex);
	if (p->m_to.empty() && p->m_cc.empty() && p->m_bcc.empty()) {
		setError("MailError", u"The mail has no recipient");
		return 0;
	}
	static std::atomic<int> s_nCount{0};
	std::string sBoundary = "garvenex-" + std::to_string(unixMillisNow()) + "-" + std::to_string(getpid()) + "-" + std::to_string(++s_nCount);
	std::ostringstream m;
	char sHost[256] = "localhost";
	gethostname(sHost, sizeof(sHost) - 1);
	struct passwd* pw = getpwuid(getuid());
	m << "From: " << (pw ? pw->pw_name : "user") << "@" << sHost << "\r\n";
	m << "Date: " << rfc5322Date(time(nullptr)) << "\r\n";
	if (!p->m_to.empty()) m << "To: " << join(p->m_to) << "\r\n";
	if (!p->m_cc.empty()) m << "Cc: " << join(p->m_cc) << "\r\n";
	if (!p->m_bcc.empty()) m << "Bcc: " << join(p->m_bcc) << "\r\n";
	m << "Subject: " << headerValue(p->m_sSubject) << "\r\n";
	m << "MIME-Version: 1.0\r\nContent-Type: multipart/mixed; boundary=\"" << sBoundary << "\"\r\n\r\n";
	m << "--" << sBoundary << "\r\nContent-Type: text/plain; charset=UTF-8\r\nContent-Transfer-Encoding: 8bit\r\n\r\n";
	m << crlf(p->m_sNote) << "\r\n";
	for (const std::string& sPath : p->m_attachments) {
		std::string bytes;
		if (!readFile(sPath, bytes)) {
			setErrno(sPath);
			return 0;
		}
		std::string sName = headerValue(sPath.substr(sPath.rfind('/') + 1));
		m << "--" << sBoundary << "\r\nContent-Type: application/octet-stream; name=\"" << sName << "\"\r\n";
		m << "Content-Disposition: attachment; filename=\"" << sName << "\"\r\nContent-Transfer-Encoding: base64\r\n\r\n";
		m << base64(bytes, 76) << "\r\n";
	}
	m << "--" << sBoundary << "--\r\n";

	const char* sOutbox = getenv("GARVENEX_MAIL_OUTBOX");
	std::string sFolder = sOutbox && *sOutbox ? sOutbox : tempDir() + "/garvenex-outbox";
	makeDirs(sFolder);
	return writeFile(sFolder + "/" + sBoundary + ".eml", m.str());
}
