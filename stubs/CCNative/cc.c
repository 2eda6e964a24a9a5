/*
 * Stand-in for the native Consistent Changes library (cc64.dll) that CCTable calls.
 * It exports the functions CCTable declares and passes text through unchanged: a loaded
 * "table" changes nothing. When the output buffer is too small it copies what fits and
 * reports message 83 (target buffer full) through the error callback, as CCTable expects.
 */
#include <stdlib.h>
#include <string.h>

typedef int (*CCErrorCallback)(int msgIndex, int wParam, int lParam, int *userData);

typedef struct
{
	CCErrorCallback callback;
} CCTable;

int CCLoadTableFromBuffer(const char *buffer, CCTable **handle)
{
	if (buffer == NULL)
		return -1;
	*handle = calloc(1, sizeof(CCTable));
	return *handle == NULL ? -1 : 0;
}

int CCReinitializeTable(CCTable *h)
{
	return 0;
}

int CCUnloadTable(CCTable *h)
{
	free(h);
	return 0;
}

int CCSetErrorCallBack(CCTable *h, CCErrorCallback callback)
{
	h->callback = callback;
	return 0;
}

int CCProcessBuffer(CCTable *h, const char *in, int inLen, char *out, int *outLen)
{
	int n = inLen <= *outLen ? inLen : *outLen;
	memcpy(out, in, n);
	*outLen = n;
	if (n < inLen && h->callback != NULL)
	{
		int user = 0;
		h->callback(83, 0, 0, &user);
	}
	return 0;
}
