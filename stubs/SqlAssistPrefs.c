/* Stand-in for the add-in's native SqlAssistPrefs.dll, built as a shared library under that name.
   LogErrorW appends each entry, after its message-box flag, to SqlAssistPrefs.log beside this
   library; entries that ask for a message box also go to standard error.
   LicenseType: there is no licence, always 0.
   ExecOECommand calls the command back through IOECommand and composes a script of SQL comment
   lines: the command id, the connection and the object's names from server down. Command 1 shows
   it, 2 shows and executes it, 3 writes it to a .sql file in the temp folder and opens that; any
   other command is logged with a message box. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

/* A BSTR's 4-byte length in bytes stands just before its UTF-16 characters */
typedef uint16_t *BSTR;

typedef struct OECommand {
	struct OECommandVtbl {
		void *QueryInterface, *AddRef, *Release;
		int (*GetConnection)(struct OECommand *self, BSTR *result);
		int (*GetObjName)(struct OECommand *self, int level, BSTR *result);
		int (*GetCommand)(struct OECommand *self, int *result);
		int (*ShowText)(struct OECommand *self, BSTR text, short exec);
		int (*ShowFile)(struct OECommand *self, BSTR filename);
	} *vtbl;
} OECommand;

/* UTF-16 to a new UTF-8 string; NULL gives "" */
static char *utf8(const uint16_t *s) {
	size_t n = 0;
	while (s && s[n])
		n++;
	char *out = malloc(3 * n + 1), *p = out;
	for (size_t i = 0; i < n; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			*p++ = c;
		else if (c < 0x800) {
			*p++ = 0xC0 | c >> 6;
			*p++ = 0x80 | (c & 0x3F);
		}
		else if (c < 0x10000) {
			*p++ = 0xE0 | c >> 12;
			*p++ = 0x80 | (c >> 6 & 0x3F);
			*p++ = 0x80 | (c & 0x3F);
		}
		else {
			*p++ = 0xF0 | c >> 18;
			*p++ = 0x80 | (c >> 12 & 0x3F);
			*p++ = 0x80 | (c >> 6 & 0x3F);
			*p++ = 0x80 | (c & 0x3F);
		}
	}
	*p = 0;
	return out;
}

/* UTF-8 to a new BSTR */
static BSTR bstr(const char *s) {
	uint32_t *block = malloc(4 + 2 * strlen(s) + 2);
	BSTR out = (BSTR)(block + 1), p = out;
	const unsigned char *u = (const unsigned char *)s;
	while (*u) {
		uint32_t c = *u++;
		int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
		if (more)
			c &= 0x3F >> more;
		while (more-- && (*u & 0xC0) == 0x80)
			c = c << 6 | (*u++ & 0x3F);
		if (c >= 0x10000) {
			c -= 0x10000;
			*p++ = 0xD800 | c >> 10;
			*p++ = 0xDC00 | (c & 0x3FF);
		}
		else
			*p++ = c;
	}
	*p = 0;
	*block = (p - out) * 2;
	return out;
}

static void free_bstr(BSTR s) {
	if (s)
		free((uint32_t *)s - 1);
}

/* A BSTR received from the command, as UTF-8; the BSTR is freed */
static char *take(BSTR s) {
	char *text = utf8(s);
	free_bstr(s);
	return text;
}

static void log_entry(const char *text, int msgBox) {
	Dl_info self;
	char path[4096];
	dladdr((void *)log_entry, &self);
	const char *slash = strrchr(self.dli_fname, '/');
	snprintf(path, sizeof path, "%.*sSqlAssistPrefs.log", slash ? (int)(slash - self.dli_fname + 1) : 0, self.dli_fname);
	FILE *log = fopen(path, "a");
	if (log) {
		fprintf(log, "[%d] %s\n", msgBox, text);
		fclose(log);
	}
	if (msgBox)
		fprintf(stderr, "%s\n", text);
}

void LogErrorW(const uint16_t *logText, int msgBox) {
	char *text = utf8(logText);
	log_entry(text, msgBox);
	free(text);
}

int LicenseType(void) {
	return 0;
}

void ExecOECommand(OECommand *cmd) {
	struct OECommandVtbl *call = cmd->vtbl;
	int id = 0;
	BSTR s = NULL;
	char *script, *text;
	size_t size;
	FILE *out = open_memstream(&script, &size);
	call->GetCommand(cmd, &id);
	call->GetConnection(cmd, &s);
	text = take(s);
	fprintf(out, "-- command %d\n-- connection: %s\n-- object: ", id, text);
	free(text);
	const char *dot = "";
	for (int level = 0; level <= 5; level++) {
		s = NULL;
		call->GetObjName(cmd, level, &s);
		text = take(s);
		if (*text) {
			fprintf(out, "%s%s", dot, text);
			dot = ".";
		}
		free(text);
	}
	fputc('\n', out);
	fclose(out);

	if (id == 1 || id == 2) {
		s = bstr(script);
		call->ShowText(cmd, s, id == 2 ? -1 : 0);
		free_bstr(s);
	}
	else if (id == 3) {
		const char *tmp = getenv("TMPDIR");
		char path[4096];
		snprintf(path, sizeof path, "%s/SqlAssistXXXXXX.sql", tmp && *tmp ? tmp : "/tmp");
		int fd = mkstemps(path, 4);
		if (fd < 0 || write(fd, script, size) != (ssize_t)size)
			log_entry("cannot write the script file", 1);
		else {
			s = bstr(path);
			call->ShowFile(cmd, s);
			free_bstr(s);
		}
		if (fd >= 0)
			close(fd);
	}
	else {
		char message[64];
		snprintf(message, sizeof message, "unknown command %d", id);
		log_entry(message, 1);
	}
	free(script);
}
