/* Stand-in for the four kernel32.dll calls the program makes (CreateProcess, WaitForSingleObject,
 * CloseHandle, GetOEMCP), which Windows provides and Mono on Linux does not. Built as
 * libkernel32.so beside TalveLio.exe and reached through the dllmap in app.config.
 * A process handle is the child's pid. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/wait.h>

typedef struct { intptr_t hProcess, hThread; unsigned dwProcessId, dwThreadId; } PROCESS_INFORMATION;

/* Splits a Windows command line at spaces outside quotes; backslashes become slashes. */
static char **split_command_line(const char *cmd)
{
	char *s = strdup(cmd), *out = s;
	char **argv = calloc(strlen(cmd) / 2 + 2, sizeof(char *));
	int argc = 0, quoted = 0, inarg = 0;
	for (const char *p = cmd; *p; p++) {
		if (*p == '"') { quoted = !quoted; if (!inarg) { argv[argc++] = out; inarg = 1; } continue; }
		if (*p == ' ' && !quoted) { if (inarg) { *out++ = '\0'; inarg = 0; } continue; }
		if (!inarg) { argv[argc++] = out; inarg = 1; }
		*out++ = *p == '\\' ? '/' : *p;
	}
	*out = '\0';
	return argv;
}

int CreateProcess(const char *app, const char *cmd, void *pa, void *ta, int inherit, unsigned flags,
	void *env, const char *dir, void *si, PROCESS_INFORMATION *pi)
{
	char **argv = split_command_line(cmd ? cmd : app);
	if (!argv[0] || access(argv[0], X_OK) != 0) { free(argv[0]); free(argv); return 0; }
	pid_t pid = fork();
	if (pid == 0) {
		if (dir && chdir(dir) != 0) _exit(127);
		execv(argv[0], argv);
		_exit(127);
	}
	free(argv[0]);
	free(argv);
	if (pid < 0) return 0;
	memset(pi, 0, sizeof *pi);
	pi->hProcess = pid;
	pi->dwProcessId = pid;
	return 1;
}

/* WAIT_OBJECT_0 once the process has ended, WAIT_TIMEOUT after ms milliseconds (0xFFFFFFFF: no limit). */
unsigned WaitForSingleObject(intptr_t h, unsigned ms)
{
	for (unsigned waited = 0; ms == 0xFFFFFFFFu || waited <= ms; waited += 10) {
		if (h <= 0 || waitpid((pid_t)h, NULL, WNOHANG) != 0) return 0;
		usleep(10000);
	}
	return 0x102;
}

int CloseHandle(intptr_t h)
{
	if (h > 0) waitpid((pid_t)h, NULL, WNOHANG);
	return 1;
}

/* The OEM code page of the locale in LANG. */
int GetOEMCP(void)
{
	const char *lang = getenv("LANG");
	if (lang && strncmp(lang, "zh_TW", 5) == 0) return 950;
	if (lang && strncmp(lang, "zh_CN", 5) == 0) return 936;
	return 437;
}
