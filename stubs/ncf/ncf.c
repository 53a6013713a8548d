/*
 * Stand-in for ncf.dll, the maker's native project-file reader, which can't be had here.
 * It has only the four functions that FileServiceNCF calls, and a plain text format of its own:
 *
 * Project file: a line "[NAME]" starts the file NAME in the destination folder; the lines after
 * it, up to the next such line, are that file's lines.
 * Record file (SITE, and NODENAME.pcf for each node): one record a line, the record id as a
 * decimal number, a space, the record's JSON object. Blank lines are skipped.
 *
 * '\' is taken as a path separator, as the maker's Windows reader does.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_FILES 16

static FILE *files[MAX_FILES];

static ssize_t chomp(char *line, ssize_t length)
{
    while (length > 0 && (line[length - 1] == '\n' || line[length - 1] == '\r'))
        line[--length] = '\0';
    return length;
}

static char *unix_path(const char *path)
{
    char *copy = strdup(path), *p;
    for (p = copy; *p; p++)
        if (*p == '\\')
            *p = '/';
    return copy;
}

void OpenProject(const char *sourceFileName, const char *destinationPath)
{
    char *source = unix_path(sourceFileName), *line = NULL;
    size_t size = 0;
    ssize_t length;
    FILE *in = fopen(source, "r"), *out = NULL;
    free(source);
    if (!in)
        return;
    while ((length = getline(&line, &size, in)) >= 0) {
        length = chomp(line, length);
        if (length > 2 && line[0] == '[' && line[length - 1] == ']') {
            char *name = malloc(strlen(destinationPath) + length + 2), *path;
            line[length - 1] = '\0';
            sprintf(name, "%s/%s", destinationPath, line + 1);
            path = unix_path(name);
            free(name);
            if (out)
                fclose(out);
            out = fopen(path, "w");
            free(path);
        } else if (out) {
            fprintf(out, "%s\n", line);
        }
    }
    if (out)
        fclose(out);
    free(line);
    fclose(in);
}

void OpenRecordFile(int *fileHandle, const char *fileName)
{
    char *path = unix_path(fileName);
    int i;
    for (i = 0; i < MAX_FILES && files[i]; i++)
        ;
    if (i < MAX_FILES && (files[i] = fopen(path, "r")))
        *fileHandle = i + 1;
    free(path);
}

void CloseRecordFile(int fileHandle)
{
    if (fileHandle > 0 && fileHandle <= MAX_FILES && files[fileHandle - 1]) {
        fclose(files[fileHandle - 1]);
        files[fileHandle - 1] = NULL;
    }
}

int GetJSONStringForNextRecord(int fileHandle, int *recordId, char **buffer)
{
    char *line = NULL, *json;
    size_t size = 0;
    ssize_t length;
    long id;
    if (fileHandle <= 0 || fileHandle > MAX_FILES || !files[fileHandle - 1])
        return 0;
    while ((length = getline(&line, &size, files[fileHandle - 1])) >= 0) {
        chomp(line, length);
        id = strtol(line, &json, 10);
        if (json == line)
            continue;
        *recordId = (int)id;
        while (*json == ' ')
            json++;
        free(*buffer);
        *buffer = strdup(json);
        free(line);
        return 1;
    }
    free(line);
    return 0;
}
