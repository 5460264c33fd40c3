/*
 * Declares an empty public class with only a parameterless constructor.
 */
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;

namespace PelvoNia.EntityFramework
{
    public class SecurityHashCode
    {
        public SecurityHashCode()
        {
            
        }
       
    }
   
}
