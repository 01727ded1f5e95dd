/*
 * Checks that a category's friendly id and name are present, adding a fixed message to the
 * caller's collection for each missing one instead of throwing.
 */
using System;
using System.Collections.Generic;
using PelveTix.PIM.Core.Services.Category.ValidationRules;
using PelveTix.Shared.Core.Helpers.Validation.Rules;

namespace PelveTix.PIM.Core.Services.Category.ValidationRules;

public class RequiredFields : IValidationRule
{
    public const string NameRequired = "Name is required";
    public const string IdRequired = "Id is required";

    private readonly CategoryValidationModel _data;

    public RequiredFields( CategoryValidationModel data ) { _data = data; }

    /// <summary>
    /// The checks are independent, so missing both gives two errors, id first; null or empty counts
    /// as missing, but whitespace passes.
    /// </summary>
    public void Run(ICollection<String> foundErrors)
    {
        if (string.IsNullOrEmpty(_data.FriendlyId))
        {
            foundErrors.Add(IdRequired);
        }

        if (string.IsNullOrEmpty(_data.Name))
        {
            foundErrors.Add(NameRequired);
        }
    }
}
