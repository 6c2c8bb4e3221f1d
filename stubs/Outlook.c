/* Stand-in for the Outlook host process: it only stays up until it is ended. */
#include <unistd.h>

int main(void)
{
	for (;;)
		pause();
}
