/*
 * Turns a token string into its payload JSON and leaves Json null for any malformed input, so
 * Decode itself never returns null.
 */
using System;
using System.Text;

namespace Infragistics
{
    // Reads the payload of a JSON Web Token; the signature is not checked.
    public class JWTDecoder
    {
        private JWTDecoder(CPJSONObject json)
        {
            Json = json;
        }

        public CPJSONObject Json { get; }

        public static JWTDecoder Decode(string jwt)
        {
            // Fewer than two dot-separated parts, which includes a null token, means there is no
            // payload.
            string[] parts = jwt == null ? new string[0] : jwt.Split('.');
            if (parts.Length < 2)
            {
                return new JWTDecoder(null);
            }
            string payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Pads base64url to a multiple of four: a 10-character payload gets (4 - 2) % 4 = 2
            // '=' signs, and an 8-character one gets none.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            try
            {
                return new JWTDecoder(CPJSONObject.CreateFromString(Encoding.UTF8.GetString(Convert.FromBase64String(payload))));
            }
            catch (FormatException)
            {
                return new JWTDecoder(null);
            }
        }
    }
}
