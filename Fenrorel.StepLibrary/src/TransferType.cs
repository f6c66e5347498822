/*
 * Lists the transfer kinds a step can request; ConferenceHold passes TT_Conference_Hold.
 */
namespace Fenrorel.StepLibrary
{
    public enum TransferType
    {
        TT_Transfer,
        TT_Conference3,
        TT_Conference_Preconf,
        TT_Conference_Hold,
    }
}
