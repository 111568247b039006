/*
 * A Flags byte enum where each role is a distinct power of two, so roles combine with bitwise OR;
 * for example, Administrator | Support is 5.
 */
using System;

namespace Evvinor.Utility.Security.Utility
{
    [Flags]
    public enum UserPrerogatives : byte
    {
        Administrator = 1,
        DeputyAdministrator = 2,
        Support = 4,
        Financial = 8,
        Deployment = 16
    }
}
