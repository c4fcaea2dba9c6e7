/*
 * Reads text resources embedded in the assembly that holds MdEditor, optionally decrypting them
 * with XXTea, and wraps a byte buffer in an in-memory package so it can be addressed by a pack
 * URI.
 */
using System;
using System.IO;
using System.IO.Packaging;

namespace talnelor
{
    public class ResourcesHelpers
    {
        public static string GetResource(string resName)
        {
            // Stays empty when no resource of that name exists, so callers get an empty string
            // rather than null.
            var content = string.Empty;
            using (var stream = typeof(MdEditor).Assembly.GetManifestResourceStream(resName))
            {
                if (stream != null)
                {
                    using (var reader = new StreamReader(stream))
                    {
                        content = reader.ReadToEnd();
                    }
                }
            }
            return content;
        }

        public static string GetEncryptedResource(string resName)
        {
            var content = GetResource(resName);

            if (!string.IsNullOrEmpty(content))
            {
                var key = "RESOURCE_KEY_PLACEHOLDER";
                content = XXTea.Decrypt(content, key);
            }

            // Null characters in the decrypted text become spaces; an empty or missing resource
            // skips decryption and returns empty.
            content = content.Replace('\0', ' ');
            return content;
        }

        public Uri createMemoryResourceUri(byte[] inMemoryResource, int size)
        {
            var package = Package.Open(new MemoryStream(), FileMode.Create, FileAccess.ReadWrite);
            var packageUri = new Uri("anythingBeforeColon" + Guid.NewGuid().ToString("N") + ":");
            // Registering the package in PackageStore under a fresh GUID-based URI lets the pack
            // URI built below be resolved.
            PackageStore.AddPackage(packageUri, package);

            var partUri = new Uri("/anythingAfterSlash", UriKind.Relative);
            var part = package.CreatePart(partUri, "anythingbefore/anythingafter");
            part.GetStream().Write(inMemoryResource, 0, size);

            return PackUriHelper.Create(packageUri, part.Uri);
        }
    }
}
