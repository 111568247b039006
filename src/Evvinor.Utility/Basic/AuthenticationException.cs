/*
 * BasicException for authentication; the parameterized constructor passes a message template and
 * its format arguments to the base.
 */
using System;
using Evvinor.Exceptions;

namespace Evvinor.Utility.Basic
{
	public class AuthenticationException : BasicException
	{
		public AuthenticationException()
		{
		}

		public AuthenticationException(string identifier, params Object[] parameters) : base(identifier, parameters)
		{
		}
	}
}
