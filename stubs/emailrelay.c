/* Stand-in for emailrelay.exe, the SMTP relay that the configurator drives. It relays no mail:
   it prints its arguments, one a line, listens on 127.0.0.1 at the port after --port, and waits
   until it is ended. */
#include <arpa/inet.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

int main(int argc, char **argv)
{
    int port = 0;
    for (int i = 1; i < argc; i++)
    {
        printf("%s\n", argv[i]);
        if (strcmp(argv[i], "--port") == 0 && i + 1 < argc)
            port = atoi(argv[i + 1]);
    }
    fflush(stdout);

    struct sockaddr_in addr = { 0 };
    addr.sin_family = AF_INET;
    addr.sin_port = htons(port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || bind(fd, (struct sockaddr *)&addr, sizeof addr) != 0 || listen(fd, 5) != 0)
    {
        fprintf(stderr, "emailrelay: cannot listen on port %d\n", port);
        return 1;
    }
    for (;;)
        pause();
}
