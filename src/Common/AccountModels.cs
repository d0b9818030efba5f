/*
 * Form and list models for accounts: MVC binds the log-on, change-password and register forms to
 * them, and account and category lists travel in the list types. Required fails model validation
 * on an empty value, DataType.Password renders a password input, and HiddenInput keeps UserId in a
 * hidden field so an edit post returns it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace ca.PriveRen.BraleRix.Common
{
    public class LogOnModel
    {
        [Required]
        public string UserName { get; set; }

        /// <summary>
        /// AllowHtml exempts Password, like OldPassword below, from request validation, so a
        /// password holding "&lt;" followed by a letter can be posted to sign in or to change a
        /// password; NewPassword has no AllowHtml and stays under request validation.
        /// </summary>
        [Required]
        [DataType(DataType.Password)]
        [AllowHtml]
        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }

    public class ChangePasswordModel
    {
        [Required]
        [DataType(DataType.Password)]
        [AllowHtml]
        public string OldPassword { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string NewPassword { get; set; }
    }

    public class RegisterModel
    {
        [HiddenInput(DisplayValue = false)]
        public string UserId { get; set; }

        [Required]
        public string UserName { get; set; }

        [DataType(DataType.EmailAddress)]
        public string Email { get; set; }

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; }

        [Required]
        [Display(Name = "Role")]
        public string role { get; set; }
    }

    /// <summary>An account's row in Clients; Id is the membership user's key.</summary>
    public class ClientListItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Role { get; set; }
        public bool Deleted { get; set; }
    }

    public class ClientListModel
    {
        public List<ClientListItem> Clients { get; set; } = new List<ClientListItem>();
        public bool Deleted { get; set; }
        public string Message { get; set; }
    }

    public class CategoryListItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
