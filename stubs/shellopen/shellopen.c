/* Stand-in for the Windows shell's "open a document with its default program", which
 * Process.Start(document) asks for. Mono 6.8 on Linux tries to run the document itself, finds it
 * is not executable, and then returns that failure without handing the document to xdg-open. This
 * library, preloaded into mono (LD_PRELOAD), lets mono take a document for a program and runs
 * xdg-open on it in the program's place. Nothing changes for other processes or real programs. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

static int in_mono(void)
{
    char exe[4096];
    ssize_t length = readlink("/proc/self/exe", exe, sizeof exe - 1);
    if (length < 0)
        return 0;
    exe[length] = '\0';
    return strstr(exe, "/mono") != NULL;
}

/* A regular file that no one may execute. */
static int is_document(const char *path)
{
    struct stat st;
    return path != NULL && stat(path, &st) == 0 && S_ISREG(st.st_mode) && !(st.st_mode & (S_IXUSR | S_IXGRP | S_IXOTH));
}

int access(const char *path, int mode)
{
    static int (*real_access)(const char *, int);
    if (!real_access)
        real_access = (int (*)(const char *, int))dlsym(RTLD_NEXT, "access");
    if (mode == X_OK && in_mono() && is_document(path))
        return 0;
    return real_access(path, mode);
}

int execve(const char *path, char *const argv[], char *const envp[])
{
    static int (*real_execve)(const char *, char *const[], char *const[]);
    if (!real_execve)
        real_execve = (int (*)(const char *, char *const[], char *const[]))dlsym(RTLD_NEXT, "execve");
    if (in_mono() && is_document(path)) {
        char *const open[] = { "xdg-open", (char *)path, NULL };
        return real_execve("/usr/bin/xdg-open", open, envp);
    }
    return real_execve(path, argv, envp);
}
