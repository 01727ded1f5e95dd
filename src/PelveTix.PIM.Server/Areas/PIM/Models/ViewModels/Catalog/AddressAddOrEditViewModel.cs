/*
 * Editable address and contact fields, plus inherited custom fields, nested inside the customer
 * and vendor edit forms.
 */
using System.ComponentModel.DataAnnotations;
using PelveTix.Shared.Core.Models.CustomField;

namespace PelveTix.PIM.Server.Areas.PIM.Models.ViewModels.Catalog;

public class AddressAddOrEditViewModel : CustomFieldModel
{
 public string? Street { get; set; }
 public string? PostalCode { get; set; }
 public string? CountryCode { get; set; }
 public string? City { get; set; }

 /// <summary>
 /// These attributes check format only and accept null, so both fields stay optional.
 /// </summary>
 [EmailAddress]
 public string? EmailAddress { get; set; }
 [Phone]
 public string? PhoneNumber { get; set; }
}
