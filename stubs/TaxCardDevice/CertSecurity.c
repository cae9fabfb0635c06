/* Stand-in for CertSecurity.dll, the certificate library of the tax disk: ChangeCertPwd changes
 * the password of the card's certificate. The certificate's password is kept in the file that the
 * tax card stand-in names in TAXCARD_CERT_PASSWORD. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int ChangeCertPwd(const char *oldPassword, const char *newPassword)
{
    const char *path = getenv("TAXCARD_CERT_PASSWORD");
    char current[256] = "";
    FILE *file;
    if (path == NULL || (file = fopen(path, "r")) == NULL)
        return 37;
    if (fgets(current, sizeof current, file) == NULL)
        current[0] = '\0';
    fclose(file);
    if (strcmp(current, oldPassword) != 0)
        return 12;
    if (newPassword == NULL || strlen(newPassword) < 8 || (file = fopen(path, "w")) == NULL)
        return 16;
    fputs(newPassword, file);
    fclose(file);
    return 0;
}
