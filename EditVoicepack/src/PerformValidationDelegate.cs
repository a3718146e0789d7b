/*
 * Declares an assembly-internal callback that takes only a sender object.
 */
using System;

namespace EditVoicepack
{
	internal delegate void PerformValidationDelegate(Object sender);
}
