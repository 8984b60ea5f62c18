/* Stand-in for Windows Installer (msi.dll) on machines that have none (Linux under Mono), written from the calls of
   CalneVio.AutoUpdate's MsiWrapper: the UI level and external UI handler it sets, the install log it turns on, and installs and
   patches, which this machine cannot carry out: a package that cannot be opened gives
   ERROR_INSTALL_PACKAGE_OPEN_FAILED, any other ERROR_INSTALL_SERVICE_FAILURE, and the log says so. The handler is
   never called, so the record functions it would use (MsiFormatRecordW, MsiRecordGetInteger) are not here.
   Strings arrive as UTF-16, as Mono passes CharSet.Unicode strings. */
#include <stdio.h>
#include <stddef.h>

#define ERROR_SUCCESS 0u
#define ERROR_INVALID_PARAMETER 87u
#define ERROR_INSTALL_SERVICE_FAILURE 1601u
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619u

typedef unsigned short wchar16;

static unsigned int ui_level = 5; /* INSTALLUILEVEL_BASIC until a caller sets one */
static void *ui_window;
static void *ui_handler;
static unsigned int ui_filter;
static void *ui_context;
static char log_path[4096];

/* UTF-16 to UTF-8 (characters of the basic plane; enough for paths and command lines). */
static void to_utf8(const wchar16 *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        unsigned int c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

unsigned int MsiSetInternalUI(unsigned int level, void **window)
{
    unsigned int previous = ui_level;
    ui_level = level;
    if (window) { void *old = ui_window; ui_window = *window; *window = old; }
    return previous;
}

unsigned int MsiSetExternalUIRecord(void *handler, unsigned int filter, void *context, void **previous)
{
    if (previous) *previous = ui_handler;
    ui_handler = handler;
    ui_filter = filter;
    ui_context = context;
    return ERROR_SUCCESS;
}

unsigned int MsiEnableLogW(unsigned int mode, const wchar16 *file, unsigned int attributes)
{
    if (mode == 0) { log_path[0] = 0; return ERROR_SUCCESS; }
    if (!file || !*file) return ERROR_INVALID_PARAMETER;
    to_utf8(file, log_path, sizeof log_path);
    return ERROR_SUCCESS;
}

static unsigned int run(const char *what, const wchar16 *package, const wchar16 *command_line)
{
    char path[4096], args[4096];
    to_utf8(package, path, sizeof path);
    to_utf8(command_line, args, sizeof args);
    FILE *f = fopen(path, "rb");
    unsigned int result = f ? ERROR_INSTALL_SERVICE_FAILURE : ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    if (f) fclose(f);
    if (log_path[0]) {
        FILE *log = fopen(log_path, "a");
        if (log) {
            fprintf(log, "%s %s %s: %s\n", what, path, args,
                    f ? "Windows Installer is not available on this machine" : "the package cannot be opened");
            fclose(log);
        }
    }
    return result;
}

unsigned int MsiInstallProductW(const wchar16 *package, const wchar16 *command_line)
{
    return run("Install", package, command_line);
}

unsigned int MsiApplyPatchW(const wchar16 *patch, const wchar16 *install_package, unsigned int install_type, const wchar16 *command_line)
{
    return run("Patch", patch, command_line);
}
