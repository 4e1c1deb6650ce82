/*
 * Stand-in for the game client, Main.exe: a native program that stays open a while and then
 * ends, so the launcher can start it and count the copies that run. Built on hosts other than
 * Windows by stubs/start and by the tests' project.
 */
#include <unistd.h>

int main(void)
{
	sleep(30);
	return 0;
}
