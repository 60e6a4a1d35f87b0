using System.Runtime.Serialization;

namespace SabreToothWS
{
    /// <summary>
    /// The response message is returned to any query of any of the public methods
    /// of the license server.  
    /// This message will always tell the caller whether or not their request was
    /// successful.
    /// <p />
    /// If the request is not successful, then it will supply a description of the
    /// error.  The most common errors are:
    /// <ul>
    ///   <li>No license available</li>
    ///   <li>Could not contact license server</li>
    /// <ul>
    /// <p />
    /// If the request is successful, and no other information is available, then
    /// the <tt>message</tt> string will be the empty string.
    /// <p />
    /// If the request is successful, and answer information is available, then 
    /// the <tt>message</tt> member will be filled.  
    /// The elements are as follows:
    /// <ul>
    ///     <li>licensed<li>
    ///     <li>checkoutid</li>
    /// </ul>
    /// 
    /// <p />
    /// <em>
    /// Note:  This class uses the Data API from the WCF.
    /// This requires that all variables labeled 'member'
    /// or  labeled [DataMember()] to be serialized
    /// to the web server.
    /// </em>
    /// 
    /// @see Licenser
    /// </summary>
    [DataContract]
    public class LicenseResponse
    {
        /// <summary>
        /// Create a new LicenseResponse.
        /// The initial state is <tt>Unsuccessful</tt>.
        /// </summary>
        public LicenseResponse()
        {
            // The default is failure, so a response that is returned without Set reads as
            // unsuccessful.
            success = false;
            message = string.Empty;
        }

        /// <summary>
        /// Create a LicenseResponse with the given parameters.
        /// </summary>
        /// <param name="isSuccessful">Whether or not the request was successful.</param>
        /// <param name="responseMessage">A message describing the error, or an empty string if response was successful.</param>
        public LicenseResponse(bool isSuccessful, string responseMessage)
        {
            // responseMessage is stored as given, and null is not replaced with an empty string.
            success = isSuccessful;
            message = responseMessage;
        }

        /// <summary>
        /// Both fields are always replaced together.
        /// </summary>
        public void Set(bool isSuccessful, string responseMessage)
        {
            success = isSuccessful;
            message = responseMessage;

        }

        /// <summary>
        /// Whether or not the server responded to the request.
        /// A lot of applications will only check this attribute
        /// to determine functionality, and trigger error dialogs appropriately.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool success;
        /// <summary>
        /// Because of IsRequired, deserialization fails if either field is missing from the
        /// message. For a successful isLicensed call, message carries a checkout ID as decimal text
        /// rather than being empty.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string message;
    }
}
