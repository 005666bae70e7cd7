/*
 * Tests whether a string begins with one fixed S3 bucket URL prefix.
 */
using System;

namespace ObroRia.Services.Helpers
{
	public static class NetworkHelper
	{
		private const string S3ObroRiaBucket = "https://s3.amazonaws.com/app-bucket/";

		public static bool IsAllowedS3Bucket(string host)
		{
			// A null host throws NullReferenceException, and matching is case-sensitive.
			return host.StartsWith(S3ObroRiaBucket);
		}
	}
}
