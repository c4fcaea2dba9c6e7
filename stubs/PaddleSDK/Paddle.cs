// Stand-in for the PaddleSDK licensing and purchase service, written for this build. The product
// is never activated: refresh and verification always refuse, the licence activation and product
// access windows activate nothing and report the product unpaid. No key, date or setting changes
// that.
using System;
using PaddleSDK.Licensing;
using PaddleSDK.Product;

namespace PaddleSDK
{
    public class Paddle
    {
        public static Paddle Instance { get; } = new Paddle();

        public PaddleProduct Product { get; } = PaddleProduct.CreateProduct(null);

        /// <summary>Licence activation always refuses; the product stays not activated.</summary>
        public void ShowLicenseActivationWindowForProduct(PaddleProduct product, object options, bool modal)
        {
        }

        /// <summary>The purchase answers unpaid; the product stays not activated.</summary>
        public void ShowProductAccessWindowForProduct(PaddleProduct product, object options, bool modal)
        {
        }
    }
}

namespace PaddleSDK.Licensing
{
    public enum VerificationState
    {
        Verified,
        Unverified
    }
}

namespace PaddleSDK.Product
{
    public class PaddleProduct
    {
        private PaddleProduct()
        {
        }

        public static PaddleProduct CreateProduct(string productId) => new PaddleProduct();

        public bool Activated { get; }

        public string ActivationEmail { get; }

        public string LicenseCode { get; }

        /// <summary>No trial day is granted here; the count never passes the licence check.</summary>
        public int? TrialDaysRemaining { get; } = 0;

        /// <summary>The refresh always refuses.</summary>
        public void Refresh(Action<bool> completion)
        {
            completion(false);
        }

        /// <summary>Verification always refuses.</summary>
        public void VerifyActivation(Action<VerificationState, string> completion)
        {
            completion(VerificationState.Unverified, null);
        }
    }
}
