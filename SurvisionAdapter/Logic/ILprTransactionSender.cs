/*
 * Declares sending one LprTransaction with its Asset, reporting the outcome as a bool.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using SurvisionAdapter.DataModel;

namespace SurvisionAdapter.Logic
{
    interface ILprTransactionSender
    {
        bool SendTransaction(LprTransaction lpr, Asset asset);
    }
}
