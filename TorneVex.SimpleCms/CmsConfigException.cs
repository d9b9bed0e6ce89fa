/*
 * Wraps an exception together with an ExceptionType. Message passes through the wrapped
 * exception's text when the type is Base. Otherwise it looks the text up by type in a
 * CmsErrorMessage instance.
 */
using System;
using System.Web;

namespace TorneVex.SimpleCms
{
	class CmsConfigException : ApplicationException
	{
		#region Declarations
		CmsErrorMessage _errorMessage = new CmsErrorMessage();
		Exception _exception;
		ExceptionType _exceptionType;
		#endregion
		public override string Message
		{
			get 
			{
				// With Base, the wrapped exception must already be set, or reading Message throws
				// a NullReferenceException.
				if (_exceptionType == ExceptionType.Base)
				{
					return _exception.Message;
				}
				else
					return _errorMessage[_exceptionType];
			}
		}

		public Exception ExceptionObject
		{
			get
			{
				return _exception;
			}
			set
			{
				_exception = value;
			}
		}

		public ExceptionType CmsExceptionType
		{
			get
			{
				return _exceptionType;
			}
			set
			{
				_exceptionType = value;
			}
		}

		#region Methods
		public CmsConfigException()
		{
		}

		public CmsConfigException(Exception exception, ExceptionType errorType)
		{
			_exception = exception;
			_exceptionType = errorType;
		}
		#endregion
	}
}
