/*
 * Collects CAD id strings as constants and converts between ids and system names. RegisteredCadIds
 * finds every public string constant of the class by reflection and caches the list on first use,
 * so adding a constant registers it. SystemNameToCadId maps a source system name to one of five
 * ids through the SourceSystemName checks. CadIdToSystemName maps the same five ids back to names
 * and returns null for any other id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Asfalis.Model
{
    public static class CadId
    {
        // reader/writer id
        public const string Enf                   = "100";
        public const string Acis                  = "102";
        public const string Ideas                 = "103";
        public const string Parasolid             = "105";
        public const string CatiaV4               = "106";
        public const string CreoElementsDirect    = "112";
        public const string Nx                    = "114";
        public const string CatiaV5               = "117";
        public const string Creo                  = "104";
        public const string SolidWorks            = "109";
        public const string CadMeister            = "121";
        public const string Xvl                   = "130";
        public const string Mdt                   = "141";
        public const string Inventor              = "142";
        public const string Xcad                  = "145";
        public const string Icad                  = "149";
        public const string Nastran               = "151";
        public const string Poc                   = "154";
        public const string Qif                   = "161";
        public const string Xml3d                 = "163";
        public const string SolidEdge             = "164";
        public const string Cfio                  = "167";
        public const string XpdmXml               = "169";
        public const string Pdf3D                 = "176";
        public const string CatiaV5Sa             = "170";
        public const string CreoSa                = "171";
        public const string NxSa                  = "172";
        public const string StepBom               = "175";
        public const string Vps                   = "177";
        public const string CatiaV6_Caa           = "179";
        public const string Obj                   = "180";
        public const string Stl                   = "181";
        public const string Vrml                  = "182";
        public const string Jt                    = "184";
        public const string CreoView              = "189";
        public const string Plmxml                = "194";
        public const string CatiaV6_Xcad          = "195";
        public const string Step                  = "198";
        public const string Iges                  = "199";
        public const string EyePoints             = "228";

        // structural cad id
        public const string CatiaV5Cf             = "317";
        public const string NxCf                  = "314";
        public const string CreoCf                = "304";
        public const string SolidWorksCf          = "309";
        public const string InventorCf            = "342";

        /// <summary>
        /// Null until the first read of RegisteredCadIds, then reused for every later read.
        /// </summary>
        static List<string> _registeredCadIds;
        public static List<string> RegisteredCadIds
        {
            get
            {
                if (_registeredCadIds == null)
                {
                    // The Public and Static flags limit the search to public static fields, which
                    // leaves out this private cache field; IsLiteral then keeps only const fields.
                    var idList = typeof(CadId).GetFields(System.Reflection.BindingFlags.Public | 
                        System.Reflection.BindingFlags.Static)
                        ?.Where(x => x.FieldType == typeof(string) && x.IsLiteral)
                        ?.Select(x => x.GetRawConstantValue() as string)
                        ?.ToList();

                    // Callers get a list in every case, empty at worst.
                    _registeredCadIds = idList ?? new List<string>();
                }

                return _registeredCadIds;
            }
        }

        /// <summary>
        /// Only CadMeister counts; every other id, including null, gives false.
        /// </summary>
        public static bool IsHealingOnly(string cadId)
        {
            return cadId == CadMeister;
        }

        /// <summary>
        /// A null system name gives null instead of throwing; otherwise its Name string is matched.
        /// </summary>
        public static string SystemNameToCadId(Elysium.ComponentLib.SourceSystemName systemName)
        {
            if(systemName == null)
            {
                return null;
            }
            return SystemNameToCadId(systemName.Name);
        }
        /// <summary>
        /// The checks run in a fixed order and the first match wins, so a name accepted by several
        /// checks maps to the earliest: Creo, then SolidWorks, Nx, CatiaV5 and CatiaV6_Xcad.
        /// Unmatched names return null.
        /// </summary>
        public static string SystemNameToCadId(string name)
        {
            if(Elysium.ComponentLib.SourceSystemName.IsProESourceSystemName(name))
            {
                return Creo;
            }
            if (Elysium.ComponentLib.SourceSystemName.IsSolidWorksSourceSystemName(name))
            {
                return SolidWorks;
            }
            if (Elysium.ComponentLib.SourceSystemName.IsNXSourceSystemName(name))
            {
                return Nx;
            }
            if (Elysium.ComponentLib.SourceSystemName.IsCatiaV5SourceSystemName(name))
            {
                return CatiaV5;
            }
            if (Elysium.ComponentLib.SourceSystemName.IsCatiaV6XcadSourceSystemName(name))
            {
                return CatiaV6_Xcad;
            }
            return null;
        }

        /// <summary>
        /// Only Creo depends on cadVersion. A version containing the lowercase text "wildfire" (the
        /// match is case-sensitive) gives "Wildfire"; null or any other version gives "Creo
        /// Parametric". Ids with no case return null.
        /// </summary>
        public static string CadIdToSystemName(string cadId, string cadVersion)
        {
            switch (cadId)
            {
                case Nx: return "Unigraphics";
                case CatiaV5: return "CATIAV5";
                case CatiaV6_Xcad: return "3DEXPERIENCE";
                case Creo:
                    if (cadVersion != null && cadVersion.Contains("wildfire")) return "Wildfire";
                    else return "Creo Parametric";
                case SolidWorks: return "SolidWorks";
                default:
                    return null;
            }
        }
    }
}
