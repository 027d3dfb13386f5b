/*
 * Replacement for Urlmon.DLL URLDownloadToFile, which WebDownload and Downloader (src/file.cs)
 * call, for Mono on Linux: downloads the URL into the file through Debian's libcurl (redirects
 * followed). '\' in the file name is read as '/'. Returns S_OK, or INET_E_DOWNLOAD_FAILURE with
 * no file left behind.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <curl/curl.h>

#define S_OK 0L
#define INET_E_DOWNLOAD_FAILURE ((long)0x800C0008L)

long URLDownloadToFile(void *caller, const char *url, const char *file, unsigned int reserved, void *callback)
{
    char *path = strdup(file ? file : ""), *c;
    CURL *curl;
    CURLcode rc = CURLE_FAILED_INIT;
    FILE *f;
    for (c = path; *c; c++)
        if (*c == '\\') *c = '/';
    f = fopen(path, "wb");
    if (!f || !url) {
        if (f) { fclose(f); remove(path); }
        free(path);
        return INET_E_DOWNLOAD_FAILURE;
    }
    curl = curl_easy_init();
    if (curl) {
        curl_easy_setopt(curl, CURLOPT_URL, url);
        curl_easy_setopt(curl, CURLOPT_WRITEDATA, f);
        curl_easy_setopt(curl, CURLOPT_FOLLOWLOCATION, 1L);
        curl_easy_setopt(curl, CURLOPT_ACCEPT_ENCODING, "");
        rc = curl_easy_perform(curl);
        curl_easy_cleanup(curl);
    }
    fclose(f);
    if (rc != CURLE_OK) remove(path);
    free(path);
    return rc == CURLE_OK ? S_OK : INET_E_DOWNLOAD_FAILURE;
}
