/*
 * Numbers document kinds with fixed, non-sequential codes, each labeled by a Description that
 * GetDescription returns.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace CommonM.Models
{
    /// <summary>
    /// Casts and serializers carry the explicit numbers, so changing one changes what callers
    /// receive for that kind.
    /// </summary>
    public enum DocumentType
    {
        [Description("Przyjęcie zewnętrzne")]
        PZ = 100,

        [Description("Przyjęcie zewnętrzne z VAT")]
        PZV = 45,

        [Description("Wydanie zewnętrzne")]
        WZ = 101,

        [Description("Wydanie zewnętrzne z VAT")]
        WZV = 43,

        [Description("Zamówienie klienta")]
        ZK = 16,

        [Description("Inwentaryzacja")]
        INW = 3,

        [Description("Przychód wewnętrzny")]
        PW = 4,

        [Description("Rozchód wewnętrzny")]
        RW = 5,

        [Description("Zamówienie dostawcy")]
        ZD = 15,
        
        [Description("Przesunięcie międzymagazynowe")]
        MM = 109,

        [Description("Kompletacja WZ")]
        WZ_K = 11,

        [Description("Kompletacja PZ")]
        PZ_K = 10,

        [Description("Kompletacja FS")]
        FS_K = 2,

        [Description("Kompletacja PA")]
        PA_K = 21,

        [Description("Kompletacja FZ")]
        FZ_K = 1,

        [Description("Kompletacja MM")]
        MW_K = 9,

        [Description("Kompletacja RW")]
        RW_K = 13,

        /// <summary>
        /// The *_Create members use codes from 1000 up; WZ_Create shares WZ's label, so labels
        /// alone cannot tell these two apart.
        /// </summary>
        [Description("Zamówienie od klienta")]
        ZK_Create = 1000,
        [Description("Faktura sprzedaży")]
        FS_Create = 1001,
        [Description("Wydanie zewnętrzne")]
        WZ_Create = 1002,

        /// <summary>
        /// ZD_K repeats ZD's label, so mapping a label back to a member is ambiguous here as well.
        /// </summary>
        [Description("Zamówienie dostawcy")]
        ZD_K = 115
    }
}
