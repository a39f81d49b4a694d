// Stand-in for the AWS SDK for Unity's Kinesis Firehose client (AmazonUnity.KinesisFirehose[.Model]): records go to a local file, one line each.
using System;
using System.IO;
using AmazonUnity.CognitoIdentity;
using AmazonUnity.KinesisFirehose.Model;
using AmazonUnity.Runtime;

namespace AmazonUnity.KinesisFirehose
{
	/// <summary>
	/// Appends each record's data as one line to the file named by the environment variable CYNOVIA_FIREHOSE_FILE,
	/// else firehose.log in the current directory.
	/// </summary>
	public class AmazonKinesisFirehoseClient
	{
		public const string FILE_VARIABLE = "CYNOVIA_FIREHOSE_FILE";

		public AmazonKinesisFirehoseClient(CognitoAWSCredentials credentials, RegionEndpoint region)
		{
		}

		/// <summary>The file that records go to.</summary>
		public static string FilePath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(FILE_VARIABLE);
				return string.IsNullOrEmpty(path) ? Path.Combine(Directory.GetCurrentDirectory(), "firehose.log") : path;
			}
		}

		public void PutRecordAsync(PutRecordRequest request, Action<AmazonServiceResult<PutRecordRequest, PutRecordResponse>> callback)
		{
			PutRecordResponse response = null;
			Exception exception = null;
			try
			{
				string line = System.Text.Encoding.UTF8.GetString(request.Record.Data.ToArray()).TrimEnd('\n', '\r');
				File.AppendAllText(FilePath, line + "\n");
				response = new PutRecordResponse { RecordId = Guid.NewGuid().ToString("N") };
			}
			catch (IOException e)
			{
				exception = e;
			}
			catch (UnauthorizedAccessException e)
			{
				exception = e;
			}

			if (callback != null)
				callback(new AmazonServiceResult<PutRecordRequest, PutRecordResponse>(request, response, exception));
		}
	}
}

namespace AmazonUnity.KinesisFirehose.Model
{
	public class PutRecordRequest
	{
		public string DeliveryStreamName { get; set; }

		public Record Record { get; set; }
	}

	public class Record
	{
		public MemoryStream Data { get; set; }
	}

	public class PutRecordResponse
	{
		public string RecordId { get; set; }
	}
}
