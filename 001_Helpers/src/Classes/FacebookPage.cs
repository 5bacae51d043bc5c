/*
 * Holds a page's name, value and token; two pages are equal when their Name and Value match, and
 * the Token is ignored.
 */
using System;

namespace Helpers.Classes;

[Serializable]
public class FacebookPage : BaseClass
{
    public FacebookPage()
    {
        Name = string.Empty;
        Value = string.Empty;
        Token = string.Empty;
    }

    public FacebookPage(string key, string value, string value2)
    {
        Name = key;
        Value = value;
        Token = value2;
    }

    public string Name { get; set; }
    public string Value { get; set; }
    public string Token { get; set; }

    /// <summary>
    /// The hash combines only Name and Value, consistent with Equals; a null Name or Value from the
    /// three-argument constructor makes it throw.
    /// </summary>
    public override int GetHashCode()
    {
        return Name.GetHashCode() + Value.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        var other = obj as FacebookPage;

        if (other == null)
        {
            return false;
        }

        return Name == other.Name && Value == other.Value;
    }
}
