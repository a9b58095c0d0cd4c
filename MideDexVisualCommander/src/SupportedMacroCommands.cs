/*
 * Decides whether an editor command is allowed by matching its group string against three command
 * groups and then scanning that group's table of IDs. IsSupported does the lookup. IsFindAll
 * separately recognises the VSStd97 FindCmd, which none of the tables lists, so callers can treat
 * it on its own. The tables and group strings are static and are never modified here, so both
 * checks need no setup and can be called in any order.
 */
using Microsoft.VisualStudio;
using System;

namespace MideDex.VisualCommander {
    /// <summary>
    /// Allow-list of editor commands, keyed by command group GUID string and numeric command ID. A
    /// command counts as supported only when its group string matches one of the three GUID strings
    /// below, whatever its case, and its ID appears in that group's table. Every other group,
    /// including an unknown or null one, is rejected.
    /// </summary>
    class SupportedMacroCommands {
        /// <summary>
        /// IDs of the VSStd97 group. IsSupported casts each enum value to int before comparing, so
        /// the caller's ID must be the raw numeric command ID.
        /// </summary>
        static VSConstants.VSStd97CmdID[] std97Commands = new VSConstants.VSStd97CmdID[] {
            VSConstants.VSStd97CmdID.GotoDefn,
            VSConstants.VSStd97CmdID.Undo,
            VSConstants.VSStd97CmdID.Redo,
            VSConstants.VSStd97CmdID.FindWholeWord,
            VSConstants.VSStd97CmdID.FindNext,
            VSConstants.VSStd97CmdID.FindPrev,
            VSConstants.VSStd97CmdID.Replace,
            VSConstants.VSStd97CmdID.ToolboxAddItem,
        };
        /// <summary>
        /// IDs of the VSStd2K group. A value listed twice, as OUTLN_COLLAPSE_TO_DEF is, changes
        /// nothing, because the lookup only asks whether any entry matches.
        /// </summary>
        static VSConstants.VSStd2KCmdID[] std2KCommands = new VSConstants.VSStd2KCmdID[] {
            VSConstants.VSStd2KCmdID.ADDFILTER,
            VSConstants.VSStd2KCmdID.BACKTAB,
            VSConstants.VSStd2KCmdID.COMPLETEWORD,
            VSConstants.VSStd2KCmdID.DELETEWORDLEFT,
            VSConstants.VSStd2KCmdID.DELETEWORDRIGHT,
            VSConstants.VSStd2KCmdID.FORMATDOCUMENT,
            VSConstants.VSStd2KCmdID.FORMATSELECTION,
            VSConstants.VSStd2KCmdID.HOME,
            VSConstants.VSStd2KCmdID.INSERTSNIPPET,
            VSConstants.VSStd2KCmdID.OUTLN_COLLAPSE_TO_DEF,
            VSConstants.VSStd2KCmdID.OUTLN_TOGGLE_ALL,
            VSConstants.VSStd2KCmdID.OUTLN_TOGGLE_CURRENT,
            VSConstants.VSStd2KCmdID.OUTLN_STOP_HIDING_ALL,
            VSConstants.VSStd2KCmdID.OUTLN_STOP_HIDING_CURRENT,
            VSConstants.VSStd2KCmdID.PAGEUP,
            VSConstants.VSStd2KCmdID.PARAMINFO,
            VSConstants.VSStd2KCmdID.PASTEASHTML,
            VSConstants.VSStd2KCmdID.QUICKINFO,
            VSConstants.VSStd2KCmdID.SELECTALL,
            VSConstants.VSStd2KCmdID.SHOWMEMBERLIST,
            VSConstants.VSStd2KCmdID.SURROUNDWITH,
            VSConstants.VSStd2KCmdID.TAB,
            VSConstants.VSStd2KCmdID.TOGGLEWORDWRAP,
            VSConstants.VSStd2KCmdID.UNCOMMENT_BLOCK,
            VSConstants.VSStd2KCmdID.ZOOMIN,
            VSConstants.VSStd2KCmdID.ZOOMOUT,
            VSConstants.VSStd2KCmdID.COMMENT_BLOCK,
            VSConstants.VSStd2KCmdID.OUTLN_COLLAPSE_TO_DEF,
        };
        /// <summary>
        /// Raw numeric IDs for the third group, which has no SDK enum here. They are compared as
        /// plain ints, and repeated values have no effect on the result.
        /// </summary>
        static int[] std12Commands = new int[] {
            0x5826,
            0x5841,
            0x580D,
            0x5800,
            0x5827,
            0x5828,
            0x5829,
            0x5807,
            0x5808,
            0x5809,
            0x57FE,
            0x5807,
            0x57FB,
            0x57F2,
            0x57F1,
            0x57F7,
            0x57F7,
            0x5804,
            0x57F0,
            0x57F0,
            0x57F8,
            0x5820,
            0x580B,
            0x5814,
            0x5811,
            0x580F,
            0x5848,
            0x5816,
            0x57FF,
            0x5821,
            0x580E,
            0x580C,
            0x5804,
            0x5846,
            0x5813,
            0x57F9,
            0x57F9,
            0x57F9,
            0x57F9,
            0x5809,
            0x580A,
            0x5804,
            0x5800,
            0x5800,
            0x57F2,
            0x5813,
            0x5849,
            0x5815,
            0x5812,
            0x5843,
            0x571A,
            0x5822,
            0x57FD,
            0x57FE,
            0x5812,
            0x5841,
            0x5841,
            0x5848,
            0x5845,
            0x5819,
            0x581A,
            0x581B,
            0x581C,
            0x581D,
            0x581E,
            0x581F,
            0x5817,
            0x5818,
            0x580F,
            0x5810,
            0x5801,
            0x5803,
            0x5806,
            0x5805,
            0x57FA,
            0x5823,
            0x5824,
            0x5825,
            0x581B,
            0x581D,
            0x581F,
            0x5817,
            0x5818,
            0x5819,
            0x581A,
            0x5844,
            0x5843,
            0x5842,
            0x5841,
            0x5840,
            0x57FE,

            0x5829,
            0x583F,
            0x581B,
            0x581C,
            0x581D,
            0x581E,
            0x581F,
            0x5820,
            0x5817,
            0x5818,
            0x5819,
            0x581A,
            0x5824,
            0x5825,
            0x5826,
            0x583B,
            0x57F8,
            0x5809,
            0x5841,
            0x5841,
            0x5842,
            0x5841,
            0x5843,
            0x5848,
        };
        /// <summary>
        /// The VSStd97 group, which std97Commands lists. Taken from the SDK constant. Group strings
        /// are compared ignoring case; hyphens and braces must match the caller's text.
        /// </summary>
        static string std97CommandsGuid = VSConstants.CMDSETID.StandardCommandSet97_string;
        /// <summary>
        /// The VSStd2K group, which std2KCommands lists. Taken from the SDK constant.
        /// </summary>
        static string std2KCommandsGuid = VSConstants.CMDSETID.StandardCommandSet2K_string;
        /// <summary>
        /// Group string for std12Commands, written as a literal rather than taken from the SDK.
        /// Like the others, it must match the caller's braces and hyphens, since only letter case
        /// is ignored.
        /// </summary>
        static string std12CommandsGuid = "{13A986AB-F3B6-4335-9E97-0B503F22BE37}";

        /// <summary>
        /// Returns true only when Guid names one of the three groups and ID is in that group's
        /// table. For example, the VSStd2K string in lower case with (int)VSStd2KCmdID.TAB gives
        /// true. Each check is a linear scan of a small array.
        /// </summary>
        public static bool IsSupported( string Guid, int ID ) {
            if ( string.Equals( Guid, std97CommandsGuid, StringComparison.OrdinalIgnoreCase ) ) {
                return Array.Exists( std97Commands, ( VSConstants.VSStd97CmdID i ) => {
                    return ( int )i == ID;
                } );
            } else if ( string.Equals( Guid, std2KCommandsGuid, StringComparison.OrdinalIgnoreCase ) ) {
                return Array.Exists( std2KCommands, ( VSConstants.VSStd2KCmdID i ) => {
                    return ( int )i == ID;
                } );
            } else if ( string.Equals( Guid, std12CommandsGuid, StringComparison.OrdinalIgnoreCase ) ) {
                return Array.Exists( std12Commands, ( int i ) => i == ID );
            }
            // Reached for a null, empty or unrecognised group string.
            return false;
        }

        /// <summary>
        /// True only for FindCmd in the VSStd97 group. IsSupported returns false for this pair
        /// because std97Commands does not list FindCmd, so callers need this separate check to
        /// recognise it.
        /// </summary>
        public static bool IsFindAll( string Guid, int ID ) {
            // Uses the same GUID comparison as IsSupported.
            return string.Equals( Guid, std97CommandsGuid, StringComparison.OrdinalIgnoreCase ) && ID == ( int )VSConstants.VSStd97CmdID.FindCmd;
        }
    }
}
