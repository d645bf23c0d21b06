/*
 * Tells whether a user name's domain, the text after the first '@', matches a fixed list, ignoring
 * case.
 */
using System.Collections.Generic;
using System.Linq;

namespace HelloDoor
{
    public class PreserveDomainAccount
    {
        private static List<string> DList = new List<string>
        {
            "evtavan.fed.be",
            "MelvoTec.onmicrosoft.com",
            "drasanor.de",
            "drasanor.biz",
            "drasanor.eu"
        };

        public static bool isPreservedDomainAccount(string Username)
        {
            string[] words = Username.Split('@');

            // With no '@', the result is false. For "a@b@c", only "b" is compared.
            if (words.Count() > 1 && DList.Any(d => d.ToLower() == words[1].ToLower()))
            {
                return true;
            }

            return false;
        }
    }
}
