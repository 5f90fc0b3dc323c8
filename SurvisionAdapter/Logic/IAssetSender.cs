/*
 * Declares one operation that sends a batch of LprAsset items.
 */
using System.Collections.Generic;
using Braroro.Elvovia.TC.Libs.DataModels;

namespace SurvisionAdapter.Logic
{
    interface IAssetSender
    {
        void SendLprAsset(List<LprAsset> assets);
    }
}
