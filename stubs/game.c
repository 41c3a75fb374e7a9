/* Stand-in for the game's program (Game.exe): a native program that stays open until it is
 * closed, so the launcher and Fix EAC find it among the processes from its folder. */
#include <unistd.h>

int main(void)
{
    for (;;) pause();
}
