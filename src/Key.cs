/*
 * Supplies two RSA keys as RSAKeyValue XML strings. IntegrityValidator uses GetPrivateKey to
 * decrypt the key file.
 */
namespace VALTARA
{
    public class Key
    {
        public string GetPublicKey()
        {            
            return "<RSAKeyValue><Modulus>x7YFL5gdXATZItFK9v1IaavfK0Om2br+FuONh7bvDXoCfSOFzO/EcCdxQBwLX/5" +
                   "IsevhfMTTajyCqbraiY6j68N3dyxLhHwLDkHK86+tjCSd5d3d9+lf6LIFRZ3LjtDddW9YNZc4TvQ5bhBzlG+f4NA14Eh7TTP8+sp8M5UR8c8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        }

        public string GetPrivateKey()
        {            
            return "<RSAKeyValue>PRIVATE_KEY_PLACEHOLDER</RSAKeyValue>";
        }
    }
}
