namespace com.amazon.device.iap.cpt {

using System.Collections.Generic;

public delegate void GetProductDataResponseDelegate(GetProductDataResponse eventName);
public delegate void PurchaseResponseDelegate(PurchaseResponse eventName);
public delegate void GetPurchaseUpdatesResponseDelegate(GetPurchaseUpdatesResponse eventName);
public delegate void GetUserDataResponseDelegate(GetUserDataResponse eventName);

/// <summary>
/// Bridge interface used by Responses to pass a message back to
/// PurchasingObserver. This is not available to developers.
/// </summary>
public interface IDelegator
{
    /// <summary>
    /// MessagingExecuteSuccess is called to detect that the input
    /// parameters were valid and queued to send to the Amazon
    /// Underground service. It is useful to note that this is is not a
    /// guarantee of a successful server-based response, however if it
    /// fails at this stage it is almost guaranteed that the parameters
    /// were invalid, or a network error occured preventing the message
    /// from being sent.
    /// </summary>
    void ExecuteSuccess();

    /// <summary>
    /// ExecuteSuccess is called to detect a successful response from
    /// our servers. Messages that are sent with the MessageExecute*
    /// commands are not guaranteed as they are simply sent, and a
    /// return cannot be guaranteed as can be network latency. It is
    /// recommended that you perform operations with this knowledge in
    /// mind.
    /// </summary>
    /// <param name="objDict">
    /// Dictionary<string,object> structure that is returned by
    /// our server on a successful purchase. This dictionary will
    /// always contain at least two sub elements a Dictionary<string,string>
    /// form that contains information, and a Dictionary<string, SubDict?>
    /// form that could contain further information.
    ///
    /// Fixed Dictionary Keys:
    /// "resp":
    /// Dictionary<string,string> response from the server on
    /// successful purchase. If a developer needs to retrieve this
    /// information then the Dictionary contains three pairs: responseCode,
    /// requestId, and sku. The responseCode will always be zero for a
    /// successful purchase. The requestId is randomly generated for every
    /// transaction, and the sku is the Amazon SKU passed in from the
    /// developer.
    ///
    /// "subdict":
    /// Dictionary<string,SubDict?> method to return extra data to the
    /// library. Currently this is only used by the purchase response
    /// from the server to return extra information such as the
    /// purchaseToken and requestId.
    /// </param>
    void ExecuteSuccess(Dictionary<string, object> objDict);

    /// <summary>
    /// ExecuteError is called when the server returns valid information
    /// but they denote an error, such as an item not being valid. In
    /// addition if input parameters prevented the message sending to an
    /// Amazon server, this function is also called.
    /// </summary>
    /// <param name="e">
    /// AmazonException is the object that contains the returned exception.
    /// This is the exact same exception information that is returned by
    /// AndroidJavaProxy when making calls to native Java functions.
    ///
    /// Exception Formatting:
    /// e.Message() and e.ToString() will print out different information.
    /// e.Message() will return a simple error message describing the issue,
    /// where as e.ToString() will return a full AndroidJavaProxy object
    /// translated into a string, that contains complete print out of the
    /// stack trace.
    ///
    /// AndroidJavaProxy Exceptions:
    /// If the exception has been created by an AndroidJavaProxy function then
    /// the information contained within is the class and method calls that
    /// caused the exception at the AndroidJavaProxy level.
    ///
    /// AWSome Helper Exceptions:
    /// If a parameter fails validation, and a valid purchase wasn't made this
    /// will be returned rather than the AndroidJavaProxy exception.
    /// </param>
    void ExecuteError(AmazonException e);

}
}
