using System;


namespace StdLib.Network {
	/// <summary>
	/// Some tools for parsing HTML documents.
	/// </summary>
	public class HTMLWrapper {

		#region public class Href - to parse href-s in HTML documents.
		/// <summary>
		/// Class Href is used to parse href tags inside HTML documents.
		/// </summary>
		public class Href {
			/// <summary>
			/// Matching rules used by FindNext: "href" is matched case-insensitively anywhere in
			/// the text, and the link must be enclosed in double quotes.
			/// </summary>
			const string _sHrefTag  = "href";
			const string _sEqTag    = "=";
			const string _sQuoteTag = "\"";
			const string _sOpenTag  = "<";
			const string _sCloseTag = ">";

			#region private fields
			private readonly string _sHTMLDoc;
			private int _iLinkStart;
			private int _iLinkLength;
			private int _iLabelStart;
			private int _iLabelLength;
			#endregion
		
			#region public read-only properties
			public string HTMLDoc   { get { return _sHTMLDoc; } }

			public int LinkStart    { get { return _iLinkStart; } }
			public int LinkLength   { get { return _iLinkLength; } }
			/// <summary>
			/// These offsets always come from a successful search, because the constructor throws
			/// unless the first one succeeds.
			/// </summary>
			public string GetLink() { return _sHTMLDoc.Substring(_iLinkStart, _iLinkLength); }
			public string GetTrimmedLink() { return _sHTMLDoc.Substring(_iLinkStart, _iLinkLength).Trim(); }

			public int LabelStart     { get { return _iLabelStart; } }
			public int LabelLength    { get { return _iLabelLength; } }
			public string GetLabel()  { return _sHTMLDoc.Substring(_iLabelStart, _iLabelLength); }
			#endregion

			#region constructors
			/// <summary>
			/// Constructor.
			/// </summary>
			/// <param name="sHTMLDoc">
			/// HTML document to be parsed.
			/// </param>
			public Href(string sHTMLDoc) {
				#region checks of arguments
				if (sHTMLDoc == null)
					throw new System.Exception( "The null HTML document is passed to construct Href object." );
				if (sHTMLDoc == "")
					throw new System.Exception( "The empty HTML document is passed to construct Href object." );
				#endregion
				_sHTMLDoc = sHTMLDoc;
				// An object is only created when at least one complete href is found, so the
				// getters always have a valid match.
				if (!this.FindNext(0))
					throw new System.Exception( "The HTML document has no href tags to construct Href object." );
			}
			#endregion

			#region public bool FindNext() - Finds next href tag starting from the current one.
			/// <summary>
			/// Finds next href tag starting from the current one.
			/// </summary>
			/// <returns>
			/// True if next href tag could be found, otherwise False.
			/// </returns>
			/// <remarks>
			/// <para>
			/// Searching is made starting from the initial position, which is the end of
			/// the label of the current href tag.
			/// </para>
			/// </remarks>
			/// <seealso cref="StdLib.Network.HTMLWrapper.Href.FindNext(int)" />
			public bool FindNext() {
				// The search resumes after the current label so that it cannot match the same href
				// again. On false, the current match stays as it was.
				return FindNext(_iLabelStart + _iLabelLength);
			}
			#endregion
			#region private bool FindNext( int ) - Finds the next href tag forwards from the argument position.
			/// <summary>
			/// Finds the next href tag forwards from the argument position.
			/// </summary>
			/// <param name="iSearchStartIdx">
			/// Position to start search for the next tag from.
			/// </param>
			/// <returns>
			/// True if next tag is actually found, otherwise False.
			/// </returns>
			/// <seealso cref="StdLib.Network.HTMLWrapper.Href.FindNext()" />
			private bool FindNext(int iSearchStartIdx) {
				// For `<a href="x">Hi</a>`, href is at 3, "=" at 7, and the link starts at 9 with
				// length 1. The label starts at 12 with length 2, giving "Hi".
				int iHrefTagPos = _sHTMLDoc.IndexOf(_sHrefTag, iSearchStartIdx, StringComparison.OrdinalIgnoreCase);
				if (iHrefTagPos < 0)
					return false;
				int iEqPos = _sHTMLDoc.IndexOf(_sEqTag, iHrefTagPos + _sHrefTag.Length);
				if (iEqPos < 0)
					return false;
				// The search for the opening quote does not stop at the end of the tag.
				int iLinkStart = _sHTMLDoc.IndexOf(_sQuoteTag, iEqPos + _sEqTag.Length);
				if (iLinkStart < 0)
					return false;
				iLinkStart += _sQuoteTag.Length;
				int iLinkEnd = _sHTMLDoc.IndexOf(_sQuoteTag, iLinkStart);
				if (iLinkEnd < 0)
					return false;
				int iLabelPos = _sHTMLDoc.IndexOf(_sCloseTag, iLinkEnd);
				// From here on, iLinkEnd holds the link length. An empty link such as href=""
				// gives 0 and is rejected.
				iLinkEnd -=  iLinkStart;
				if (iLinkEnd <= 0 || iLabelPos < 0)
					return false;
				iLabelPos += _sCloseTag.Length;

				int iLabelEnd = _sHTMLDoc.IndexOf(_sOpenTag, iLabelPos);
				iLabelEnd -= iLabelPos;
				// An empty label (length 0) is accepted, but there must be a '<' somewhere after
				// the '>'.
				if (iLabelEnd < 0)
					return false;

				// The fields are assigned only after every check passes, so a failed search leaves
				// the previous match intact.
				_iLinkStart = iLinkStart;
				_iLinkLength = iLinkEnd;
				_iLabelStart = iLabelPos;
				_iLabelLength = iLabelEnd;
				return true;
			}
			#endregion
		}
		#endregion
	}
}
