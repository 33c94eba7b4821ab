/*
 * Declares BouncyCastle crypto contracts for key-pair generation, key agreement, DSA-style
 * signing, signing with message recovery, and streamed signature creation and verification.
 * Several follow BouncyCastle's pattern of calling Init with parameters before GenerateKeyPair,
 * CalculateAgreement or GenerateSignature.
 */
using System.IO;
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto
{
    public interface IAsymmetricCipherKeyPairGenerator
    {
        void Init(KeyGenerationParameters parameters);

        AsymmetricCipherKeyPair GenerateKeyPair();
    }

    public interface IBasicAgreement
    {
        void Init(ICipherParameters parameters);

        int GetFieldSize();

        BigInteger CalculateAgreement(ICipherParameters pubKey);
    }

    public interface IBlockResult
    {
        byte[] Collect();

        int Collect(byte[] destination, int offset);
    }

    /// <summary>
    /// A signature is the pair (r, s): GenerateSignature returns it as a BigInteger array and
    /// VerifySignature takes the two parts separately; Init's forSigning flag picks which direction
    /// the instance serves.
    /// </summary>
    public interface IDsa
    {
        string AlgorithmName
        {
            get;
        }

        void Init(bool forSigning, ICipherParameters parameters);

        BigInteger[] GenerateSignature(byte[] message);

        bool VerifySignature(byte[] message, BigInteger r, BigInteger s);
    }

    public interface ISignatureFactory
    {
        object AlgorithmDetails
        {
            get;
        }

        IStreamCalculator CreateCalculator();
    }

    public interface ISignerWithRecovery : ISigner
    {
        bool HasFullMessage();

        byte[] GetRecoveredMessage();

        void UpdateWithRecoveredMessage(byte[] signature);
    }

    public interface IStreamCalculator
    {
        Stream Stream
        {
            get;
        }

        object GetResult();
    }

    public interface IVerifier
    {
        bool IsVerified(byte[] data);

        bool IsVerified(byte[] source, int off, int length);
    }

    public interface IVerifierFactory
    {
        object AlgorithmDetails
        {
            get;
        }

        IStreamCalculator CreateCalculator();
    }

    public interface IVerifierFactoryProvider
    {
        IVerifierFactory CreateVerifierFactory(object algorithmDetails);
    }
}
