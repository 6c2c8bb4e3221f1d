/* Stand-in for the follow-up program, which is not part of these files: it names its argument. */
#include <stdio.h>

int main(int argc, char **argv)
{
	printf("OutlookAddressbookReader2: %s\n", argc > 1 ? argv[1] : "");
	return 0;
}
