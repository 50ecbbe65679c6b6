/*
 * Stand-in for rpw15.dll, the RTF-to-PDF converter (another product) that the demo's Test6 calls.
 * The converter is never licensed here: the licence call refuses every key, so a session converts
 * nothing. Built by Demo/Demo.csproj into librpw15.so; Demo.exe.config maps rpw15.dll to it.
 * Booleans are Win32 BOOLs (int), as the demo's DllImports marshal them.
 */
#include <stdlib.h>
#include <string.h>

#define RPS_ERR_LICENSE 1        /* the licence key was refused */

/* A converted buffer as RpsConvertBuffer hands it out: its length and bytes. */
typedef struct { int len; unsigned char data[1]; } RpsBuf;

/* A conversion session: with no licence, it only counts the conversions it refused. */
typedef struct { int refused; } RpsSession;

/* Refuses the licence: returns RPS_ERR_LICENSE (0 would mean accepted). */
int RpsSetLicenseInfo(const char *LicKey, const char *LicNum, const char *company)
{
	(void)LicKey; (void)LicNum; (void)company;
	return RPS_ERR_LICENSE;
}

/* A new session; NULL when out of memory. */
void *RpsNewSession(void)
{
	return calloc(1, sizeof(RpsSession));
}

/* Ends a session; false for no session. */
int RpsEndSession(void *id)
{
	if (!id) return 0;
	free(id);
	return 1;
}

/* Converts an RTF file to a PDF file: without a licence nothing is written; returns false. */
int RpsConvertFile(void *id, const char *RtfFile, const char *PdfFile)
{
	(void)RtfFile; (void)PdfFile;
	if (id) ((RpsSession *)id)->refused++;
	return 0;
}

/* Converts RTF text to a PDF buffer: without a licence there is no buffer (NULL, length 0). */
void *RpsConvertBuffer(void *id, const char *RtfString, int RtfStringLen, int *OutBufLen)
{
	(void)RtfString; (void)RtfStringLen;
	if (OutBufLen) *OutBufLen = 0;
	if (id) ((RpsSession *)id)->refused++;
	return NULL;
}

/* Copies a converted buffer's bytes (at most PdfBytesLen) into PdfBytes and frees it; false for no buffer. */
int RpsHandleToStr(unsigned char *PdfBytes, int PdfBytesLen, void *hMem)
{
	RpsBuf *b = (RpsBuf *)hMem;
	if (!b || !PdfBytes) return 0;
	memcpy(PdfBytes, b->data, (size_t)(PdfBytesLen < b->len ? PdfBytesLen : b->len));
	free(b);
	return 1;
}
