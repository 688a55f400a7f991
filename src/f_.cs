/*
 * Supplies the texts that the tests compare the window's labels, status and dialog captions
 * against. Each field and parameterless method yields a string equal to its own name, u_ builds a
 * message from a fixed prefix, and TO_ and j_ look up appSettings. The tests build every expected
 * text from these same members, so expected and shown texts keep matching whatever the members
 * return.
 */
using System.Configuration;

namespace DIMTool
{
    /// <summary>
    /// The program's hidden string table. Each member stands for its hidden string by its own
    /// name; the two addresses are read from the appSettings of App.config.
    /// </summary>
    public static class f_
    {
        /// <summary>
        /// Fields are joined with method results where a text has two parts, e.g. dD_ + FC_() gives
        /// "dD_FC_", the engine-hours placeholder the tests wait on.
        /// </summary>
        public static readonly string h0_ = "h0_";
        public static readonly string p_ = "p_";
        public static readonly string lY_ = "lY_";
        public static readonly string dD_ = "dD_";
        public static readonly string s_ = "s_";

        /// <summary>
        /// A key missing from appSettings gives null rather than throwing, so TO_ and j_ are null
        /// without an App.config that sets them.
        /// </summary>
        public static string TO_ { get { return ConfigurationManager.AppSettings["TO_"]; } }
        public static string j_ { get { return ConfigurationManager.AppSettings["j_"]; } }

        /// <summary>
        /// With an empty message this gives the bare prefix "u_", which the tests use with
        /// StartsWith to catch any error status; u_("ERR_INVALID_PROTOCOL_ID") gives
        /// "u_ERR_INVALID_PROTOCOL_ID".
        /// </summary>
        public static string u_(string message) { return "u_" + message; }

        public static string l_() { return "l_"; }
        public static string A_() { return "A_"; }
        public static string E_() { return "E_"; }
        public static string M_() { return "M_"; }
        public static string vZ_() { return "vZ_"; }
        public static string h_() { return "h_"; }
        public static string lH_() { return "lH_"; }
        public static string S_() { return "S_"; }
        public static string YS_() { return "YS_"; }
        public static string g_() { return "g_"; }
        public static string m_() { return "m_"; }
        public static string q_() { return "q_"; }
        public static string i_() { return "i_"; }
        public static string cV_() { return "cV_"; }
        public static string FC_() { return "FC_"; }
        public static string lM_() { return "lM_"; }
        public static string MN_() { return "MN_"; }
        public static string e_() { return "e_"; }
        public static string T_() { return "T_"; }
        public static string C_() { return "C_"; }
        public static string D_() { return "D_"; }
        public static string W__() { return "W__"; }
        public static string B_() { return "B_"; }
        public static string d_() { return "d_"; }
        public static string P_() { return "P_"; }
        public static string r_() { return "r_"; }
        public static string R_() { return "R_"; }
        public static string mK_() { return "mK_"; }
        public static string x_() { return "x_"; }
        public static string eW_() { return "eW_"; }
    }
}
