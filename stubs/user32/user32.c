/* Stand-in for user32.dll under Mono: only RegisterWindowMessage, the one call PicMe makes.
   Like Windows it hands out numbers from 0xC000 up, the same number for the same name
   (compared without case). PicMe.exe.config maps user32.dll to this library. */
#include <string.h>
#include <strings.h>
#include <stdlib.h>

static char *names[0x4000];
static unsigned count;

unsigned RegisterWindowMessage(const char *name)
{
	unsigned i;
	for (i = 0; i < count; i++)
		if (strcasecmp(names[i], name) == 0)
			return 0xC000 + i;
	if (count == 0x4000)
		return 0;
	names[count] = strdup(name);
	return 0xC000 + count++;
}
