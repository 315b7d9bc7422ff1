namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Deployment profile validation result.
    /// </summary>
    public enum ValidateDeploymentProfileResult
    {
        /// <summary>
        /// Valid (Default value).
        /// </summary>
        Valid = 0,
        /// <summary>
        /// Deployment profile does not exist.
        /// </summary>
        NotExist = 1,
        /// <summary>
        /// Can not access to deployment profile.
        /// </summary>
        CanNotAccess = 2,
        /// <summary>
        /// Invalid format (Not packed in compressed format with Zlib or invalid profile structure).
        /// </summary>
        InvalidFormat = 3,
        /// <summary>
        /// Invalid zip Password (Does not correspond to the deployment profile).
        /// </summary>
        InvalidZipPassword = 4,
        /// <summary>
        /// Contains invalid EDPK password (Fail to decrypt at least one EDPK file inside deployment profile).
        /// </summary>
        ContainsInvalidEdpkPassword = 5,
        /// <summary>
        /// Contains not accessible EDPK path (Do not have permission to read at least one EDPK file inside deployment profile).
        /// </summary>
        ContainsNotAccesibleEdpkPath = 6,
        /// <summary>
        /// Contains invalid EDPK path (EDPK file does not exist at least one EDPK directory path inside deployment profile).
        /// </summary>
        ContainsInvalidEdpkPath = 7,
        // used by 014
        CsvInvalidFilePath,
        InvalidFormatForMapply,
        InvalidPasswordForMapply,
        NotAuthority,
        NotExistFile,
        SsfInvalidFilePath,
        Success,
        WrongPasswordForMapply
    }
}
