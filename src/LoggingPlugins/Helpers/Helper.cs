/*
 * Builds the bracketed before/after fragments used in audit messages. BuildLoggingMessageFromList
 * writes a caller-supplied prefix, the old items joined by commas, "][", the new items joined by
 * commas, and a closing "]". BuildLoggingMessageMetadata matches each new metadata field to the
 * old field with the same name, skips fields whose raw values are equal, and splits JSON-array
 * values into items. It then passes each changed pair to BuildLoggingMessageFromList. Both methods
 * return a StringBuilder that the caller appends to its own message.
 */
using GALREVAN.Framework.Common.Extensions;
using GALREVAN.Framework.Entities.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace GALREVAN.ProjectManagement.LoggingPlugins.Helpers;
public static class Helper
{
    /// <summary>
    /// The prefix must carry the opening bracket. For example, prefix "ChangeLabels[" with exists
    /// [a,b] and changes [c] gives "ChangeLabels[a,b][c]". A null or empty list leaves its segment
    /// blank, as in "X[][c]". When compareField is empty, each whole item is rendered with
    /// ToString.
    /// </summary>
    public static StringBuilder BuildLoggingMessageFromList<T>(string initialLoggingMessage, List<T> exists, List<T> changes, string compareField = "")
    {
        StringBuilder loggingMessage = new StringBuilder(initialLoggingMessage);

        if (exists != null && exists.Any())
        {
            if (!string.IsNullOrEmpty(compareField))
            {
                // Each item is rendered as the value of the property named by compareField, not as
                // the item itself.
                loggingMessage.Append(string.Join(',', exists.Select(x => x.GetPropValue(compareField).ToString())));
            }
            else
            {
                loggingMessage.Append(string.Join(',', exists.Select(x => x.ToString())));
            }
        }

        // This separator is written even when both lists are empty, so the output always has two
        // bracket pairs.
        loggingMessage.Append("][");

        if (changes != null && changes.Any())
        {
            if (!string.IsNullOrEmpty(compareField))
            {
                loggingMessage.Append(string.Join(',', changes.Select(x => x.GetPropValue(compareField).ToString())));
            }
            else
            {
                loggingMessage.Append(string.Join(',', changes.Select(x => x.ToString())));
            }
        }
        loggingMessage.Append("]");
        return loggingMessage;
    }

    /// <summary>
    /// If either list is null, an empty builder is returned. Only fields in the new list are
    /// examined, so a field that exists only in the old list is not reported.
    /// </summary>
    public static StringBuilder BuildLoggingMessageMetadata(List<MetaField> oldMetadataContentObjs, List<MetaField> newMetadataContentObjs)
    {
        StringBuilder loggingMessage = new StringBuilder("");
        if (oldMetadataContentObjs != null && newMetadataContentObjs != null)
        {
            foreach (var newMetadata in newMetadataContentObjs)
            {
                // The match is an exact FieldName comparison. oldValue is null when no old field
                // matches or when the matched field has no value.
                string oldValue = oldMetadataContentObjs.Find(x => x.FieldName.Equals(newMetadata.FieldName))?.FieldValues;
                List<Object> oldValueObjs = new List<object>();
                List<Object> newValueObjs = new List<object>();
                if (oldValue != null)
                {
                    // Raw strings that are identical mean no change, so nothing is written for
                    // this field.
                    if (oldValue == newMetadata.FieldValues)
                    {
                        continue;
                    }
                    else
                    {
                        // A value wrapped in '[' and ']' is parsed as a JSON array and each
                        // element becomes one item. Any other value is kept whole as a single
                        // item.
                        if (oldValue.StartsWith('[') && oldValue.EndsWith(']'))
                        {
                            oldValueObjs = JsonSerializer.Deserialize<List<Object>>(oldValue);
                        }
                        else
                        {
                            oldValueObjs.Add(oldValue);
                        }
                    }
                }

                if (newMetadata.FieldValues != null)
                {
                    if (newMetadata.FieldValues.StartsWith('[') && newMetadata.FieldValues.EndsWith(']'))
                    {
                        newValueObjs = JsonSerializer.Deserialize<List<Object>>(newMetadata.FieldValues);
                    }
                    else
                    {
                        newValueObjs.Add(newMetadata.FieldValues);
                    }
                }

                // Segments are concatenated with no separator. For example, field "Color" going
                // from "red" to "blue" gives "ChangeColor[red][blue]".
                loggingMessage.Append(BuildLoggingMessageFromList<Object>("Change" + newMetadata.FieldName + "[", oldValueObjs, newValueObjs));
            }
        }

        return loggingMessage;
    }
}
