/*
 * Holds the fixed GUID strings for the package, its command set and a page, plus the command set
 * GUID parsed once into a Guid value.
 */
using System;

namespace MideDex.VisualCommander
{
  static class GuidList
  {
    public const string guidVisualCommanderPkgString = "9a7ebb7f-b08c-4e35-9898-a7b73468a624";
    public const string guidVisualCommanderCmdSetString = "08b4a2cc-a2da-4959-9d46-6dc492080b48";
    public const string guidPageGeneralString = "f3c36eea-7845-4f80-9bde-4a6ac6a2556b";

    public static readonly Guid guidVisualCommanderCmdSet = new Guid(guidVisualCommanderCmdSetString);
  }
}
