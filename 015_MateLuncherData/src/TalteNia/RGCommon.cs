/*
 * Process-wide static values: a settable Id and fixed Version and Title strings.
 */
using System;

namespace TalteNia
{
    public static class RGCommon
    {
        public static int Id { get; set; }

        public static string Version { get; } = "1.10";

        public static string Title { get; } = "";

    }
}
