/*
 * Stand-in for the native Consistent Changes library (cc64.dll) that CCTable calls.
 * It exports the functions CCTable declares and runs the plain part of the CC language: rules
 * "match > output" whose sides are quoted strings ('...' or "..."), dNNN (decimal byte), xHH
 * (hex byte) and nl (line feed); c starts a comment; one group, entered by "begin > use(name)".
 * At each place of the input the rule with the longest match wins; bytes no rule matches pass
 * through. A table with anything else fails to load (CCTable then leaves text unchanged). When
 * the output buffer is too small it copies what fits and reports message 83 (target buffer
 * full) through the error callback, as CCTable expects.
 */
#include <ctype.h>
#include <stdlib.h>
#include <string.h>

typedef int (*CCErrorCallback)(int msgIndex, int wParam, int lParam, int *userData);

typedef struct
{
	char *match, *output;
	int matchLen, outputLen;
} Rule;

typedef struct
{
	CCErrorCallback callback;
	Rule *rules;
	int count;
} CCTable;

/* Appends one element at *p (string, dNNN, xHH or nl) to buf; gives 0 when *p is none of these. */
static int ReadElement(const char **p, char *buf, int *len)
{
	const char *s = *p;
	if (*s == '\'' || *s == '"')
	{
		const char *end = strchr(s + 1, *s);
		if (end == NULL)
			return 0;
		memcpy(buf + *len, s + 1, end - s - 1);
		*len += end - s - 1;
		*p = end + 1;
		return 1;
	}
	if ((*s == 'd' && isdigit((unsigned char)s[1])) || (*s == 'x' && isxdigit((unsigned char)s[1])))
	{
		char *end;
		long value = strtol(s + 1, &end, *s == 'd' ? 10 : 16);
		if (value > 255 || isalnum((unsigned char)*end))
			return 0;
		buf[(*len)++] = (char)value;
		*p = end;
		return 1;
	}
	if (strncmp(s, "nl", 2) == 0 && !isalnum((unsigned char)s[2]))
	{
		buf[(*len)++] = '\n';
		*p = s + 2;
		return 1;
	}
	return 0;
}

static int IsWordAt(const char *s, const char *word)
{
	size_t n = strlen(word);
	return strncmp(s, word, n) == 0 && !isalnum((unsigned char)s[n]);
}

/* Skips a "(name)" at *p that closes before lineEnd; gives 0 when there is none. */
static int SkipName(const char **p, const char *lineEnd)
{
	const char *close = strchr(*p, ')');
	if (close == NULL || close >= lineEnd)
		return 0;
	*p = close + 1;
	return 1;
}

/* Parses the table into h; gives -1 on anything outside the supported part of the language. */
static int ParseTable(const char *text, CCTable *h)
{
	int groups = 0;
	const char *p = text;
	while (*p)
	{
		const char *lineEnd = strchr(p, '\n');
		if (lineEnd == NULL)
			lineEnd = p + strlen(p);
		char *match = malloc(lineEnd - p + 1), *output = malloc(lineEnd - p + 1);
		/* side: 0 match, 1 output, 2 the rest of a begin line */
		int matchLen = 0, outputLen = 0, side = 0, ok = 1;
		while (ok && p < lineEnd)
		{
			if (isspace((unsigned char)*p))
				p++;
			else if (IsWordAt(p, "c"))
				p = lineEnd;
			else if (side == 0 && matchLen == 0 && IsWordAt(p, "begin"))
				p += 5, side = 2;
			else if (side == 0 && matchLen == 0 && strncmp(p, "group(", 6) == 0)
				ok = SkipName(&p, lineEnd) && ++groups == 1;
			else if (side == 2 && *p == '>')
				p++;
			else if (side == 2 && strncmp(p, "use(", 4) == 0)
				ok = SkipName(&p, lineEnd);
			else if (side == 0 && *p == '>')
				side = 1, p++;
			else if (side < 2)
				ok = ReadElement(&p, side == 0 ? match : output, side == 0 ? &matchLen : &outputLen);
			else
				ok = 0;
		}
		if (ok && side == 1 && matchLen > 0)
		{
			h->rules = realloc(h->rules, (h->count + 1) * sizeof(Rule));
			h->rules[h->count++] = (Rule){ match, output, matchLen, outputLen };
		}
		else
		{
			free(match);
			free(output);
			if (!ok || side == 1 || matchLen > 0)
				return -1;
		}
		p = *lineEnd ? lineEnd + 1 : lineEnd;
	}
	return 0;
}

int CCUnloadTable(CCTable *h)
{
	for (int i = 0; i < h->count; i++)
	{
		free(h->rules[i].match);
		free(h->rules[i].output);
	}
	free(h->rules);
	free(h);
	return 0;
}

int CCLoadTableFromBuffer(const char *buffer, CCTable **handle)
{
	if (buffer == NULL)
		return -1;
	*handle = calloc(1, sizeof(CCTable));
	if (*handle == NULL)
		return -1;
	if (ParseTable(buffer, *handle) != 0)
	{
		CCUnloadTable(*handle);
		*handle = NULL;
		return -1;
	}
	return 0;
}

int CCReinitializeTable(CCTable *h)
{
	return 0;
}

int CCSetErrorCallBack(CCTable *h, CCErrorCallback callback)
{
	h->callback = callback;
	return 0;
}

int CCProcessBuffer(CCTable *h, const char *in, int inLen, char *out, int *outLen)
{
	int room = *outLen, n = 0, full = 0;
	for (int i = 0; i < inLen && !full;)
	{
		const Rule *best = NULL;
		for (int r = 0; r < h->count; r++)
		{
			const Rule *rule = &h->rules[r];
			if (rule->matchLen <= inLen - i && (best == NULL || rule->matchLen > best->matchLen) &&
				memcmp(in + i, rule->match, rule->matchLen) == 0)
			{
				best = rule;
			}
		}
		const char *piece = best != NULL ? best->output : in + i;
		int pieceLen = best != NULL ? best->outputLen : 1;
		int fits = pieceLen <= room - n ? pieceLen : room - n;
		memcpy(out + n, piece, fits);
		n += fits;
		full = fits < pieceLen;
		i += best != NULL ? best->matchLen : 1;
	}
	*outLen = n;
	if (full && h->callback != NULL)
	{
		int user = 0;
		h->callback(83, 0, 0, &user);
	}
	return 0;
}
