/*
 * Case-insensitive substring test that lowercases both strings with the current culture before
 * Contains.
 */
using System;

namespace Bralenix.Models.Filtering
{
  public static  class StringHelper
    {
        public static bool ContainsNoCase(this string original,string containString)
        {
            return original.ToLower().Contains(containString.ToLower());
        }
    }
}
