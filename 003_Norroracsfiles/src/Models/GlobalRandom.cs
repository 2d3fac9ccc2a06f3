/*
 * Holds one Random instance that any code can share for drawing numbers.
 */
using System;

namespace NorroRa.Models;

public static class GlobalRandom
{
    public static Random Random = new Random();
}
