/*
 * Fax interface kinds numbered 0 to 10, plus Test at 99, kept apart from the rest.
 */
namespace Trace.Common.Transactions.Faxes
{
    public enum FaxInterfaceTypes
    {
        None = 0,
        FaxLogic = 1,
        RightFax = 2,
        XMedius = 3,
        BisCom = 4,
        RightFaxCloud = 5,
        ConcordFax = 6,
        RightFaxWeb = 7,
        EtherFax = 8,
        MagicFax = 9,
        eFax = 10,
        Test = 99
    }
}
