/*
 * Bit flags, each a distinct power of two, so members combine with bitwise OR, e.g. Key|Value
 * gives 5.
 */
using Microsoft.Win32;
using System;

namespace AlroRo
{
    [Flags]
    public enum RegChangeNotifyFilter
    {
        Key=1,
        Attribute=2,
        Value=4,
        Security=8
    }
}
