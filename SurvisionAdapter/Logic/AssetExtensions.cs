/*
 * Extension methods that format an Asset as a short log string and check that an Asset is complete
 * enough for a create, remove or update request. IsValid picks the checks by request type and
 * gathers every problem found into one newline-separated message, using the private parameter
 * check for create and update.
 */
using Braroro.Elvovia.TC.Libs.DataModels;
using System.Collections.Generic;
using System.Text;

namespace SurvisionAdapter.Logic
{
    internal static class AssetExtensions
    {
        //Extensions
        internal static string ToLog(this Asset asset)
        {
            return $"{asset.Uid} {asset.Category}{(asset.Category == AssetCategoryType.Vehicle ? $"-{asset.Type}" : "")}";
        }

        /// <summary>
        /// Returns true only when no problem was collected; then message is an empty string, while
        /// a null asset returns false with its own message.
        /// </summary>
        internal static bool IsValid(this Asset asset, RequestType type, out string message)
        {
            if (asset == null)
            {
                message = "Asset can't be null";
                return false;
            }
            StringBuilder messageBuilder = new StringBuilder();
            switch (type)
            {
                // Create checks only the parameters, since no Uid is required yet; Remove checks
                // only the Uid; Update checks both.
                case RequestType.Create:
                    if (!asset.Parameters.AreValid(out string parameterMessage))
                    {
                        messageBuilder.AppendLine(parameterMessage);
                    }
                    break;
                case RequestType.Remove:
                    if (string.IsNullOrWhiteSpace(asset.Uid))
                    {
                        messageBuilder.AppendLine("Id can't be null");
                    }
                    break;
                case RequestType.Update:
                    if (string.IsNullOrWhiteSpace(asset.Uid))
                    {
                        messageBuilder.AppendLine("Id can't be null");
                    }
                    if (!asset.Parameters.AreValid(out string parameterMessage2))
                    {
                        messageBuilder.AppendLine(parameterMessage2);
                    }
                    break;
                // Any other request type always fails, so new RequestType values need a case here.
                default:
                    messageBuilder.AppendLine($"Invalid Request {type}");
                    break;
            }
            message = messageBuilder.ToString();
            return message.Length == 0;
        }

        /// <summary>
        /// A null or empty list counts as valid and sets message to null, not to an empty string.
        /// For [null, {Key=" "}] the message holds two lines, for index 0 being null and index 1
        /// having a blank key.
        /// </summary>
        private static bool AreValid(this List<AssetParameter> parameters, out string message)
        {
            if (parameters == null || parameters.Count == 0)
            {
                message = null;
                return true;
            }
            StringBuilder messageBuilder = new StringBuilder();
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i] == null)
                {
                    messageBuilder.AppendLine($"Parameter [{i}] can't be null");
                    // Skips the key check, which would otherwise dereference the null entry.
                    continue;
                }

                if (string.IsNullOrWhiteSpace(parameters[i].Key))
                {
                    messageBuilder.AppendLine($"Parameter [{i}] key can't be null");
                }
            }
            message = messageBuilder.ToString();
            return messageBuilder.Length == 0;
        }
    }
}
