/*
 * Exception that carries a message id and its string parameters instead of a formatted text. Both
 * constructors set the same fixed category. Only the second constructor passes a fixed base
 * message and an inner exception on to Exception.
 */
using System;

namespace IPhoneConnector.Exceptions
{
	public class BaseIPhoneConnectorException : Exception
	{
		private string _messageId;
		private string[] _msgParas;
		private string _category;

		public string MessageId
		{
			get
			{
				return _messageId;
			}
			set
			{
				_messageId = value;
			}
		}

		public string[] MsgParas
		{
			get
			{
				return _msgParas;
			}
			set
			{
				_msgParas = value;
			}
		}

		public BaseIPhoneConnectorException(string messageId, params string[] msgParas)
		{
			_category = "IPhoneConnector Exception";
			_messageId = messageId;
			_msgParas = msgParas;
		}

		public BaseIPhoneConnectorException(Exception innerException,string messageId, params string[] msgParas)
			: base("BaseIPhoneConnectorException", innerException)
		{
			_category = "IPhoneConnector Exception";
			_messageId = messageId;
			_msgParas = msgParas;
		}
	}
}
