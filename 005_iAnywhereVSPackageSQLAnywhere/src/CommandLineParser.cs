/*
 * Parses an argv-style token array against a caller-supplied set of option definitions, writing
 * each option's value and found flag straight into those CmdLineOption objects. Parse walks the
 * tokens and groups each option token with the non-option tokens after it. It converts them
 * according to the option type, then checks mandatory options and exclusive groups. On failure it
 * stops and leaves a localized message in Error. Values are read back through the name indexer or
 * the typed getters, and a subclass can react to each option as it is found by overriding
 * FoundOption.
 */
namespace iAnywhere.VSPackage.SQLAnywhere {
    using System;
    using System.Text;

    internal class CommandLineParser {
        // all possible parsing errors
        private enum ParsingError {
            DuplicateOpt,
            OptArgMissing,
            OptMissing,
            UnrecognizedOpt
        };

        /// <summary>
        /// Null after a successful Parse; otherwise holds the first error met, formatted from a
        /// localized template.
        /// </summary>
        private string _error;
        /// <summary>
        /// Characters that may start an option token, chosen anew by each Parse call.
        /// </summary>
        private char[] _separators;
        private CmdLineOption[] _CmdLineOptions;
        private CmdLineOptExclusiveGroup[] _exclusiveOptGroups;

        /// <summary>
        /// Both arrays are kept by reference, so parse results land in the caller's option objects;
        /// Parse never clears FoundInCmdLine or Value on them.
        /// </summary>
        public CommandLineParser(CmdLineOption[] CmdLineOptions, CmdLineOptExclusiveGroup[] exclusiveOptGroups) {
            _CmdLineOptions = CmdLineOptions;
            _exclusiveOptGroups = exclusiveOptGroups;
        }

        public string Error {
            get {
                return _error;
            }
        }

        public CmdLineOption[] CmdLineOptions {
            get {
                return _CmdLineOptions;
            }
        }

        /// <summary>
        /// The typed getters cast the indexer's result, so asking for the wrong type, such as
        /// GetString on a Bool option, throws InvalidCastException.
        /// </summary>
        public bool GetBool(string optName) {
            return (bool) this[optName];
        }

        public string GetString(string optName) {
            return (string) this[optName];
        }

        public string[] GetStringArray(string optName) {
            return (string[]) this[optName];
        }

        /// <summary>
        /// Compares the name case-insensitively with each option's long or short name in array
        /// order and returns the first match's Value, which is the constructor default until Parse
        /// sets it; an unknown name throws ArgumentException.
        /// </summary>
        public Object this[string optName] {
            get {
                foreach (CmdLineOption opt in _CmdLineOptions) {
                    if (String.Compare(opt.LongName, optName, true) == 0 || String.Compare(opt.ShortName, optName, true) == 0) {
                        return opt.Value;
                    }
                }
                throw new ArgumentException("Argument not found.", "optName");
            }
        }

        /// <summary>
        /// Returns true when the tokens parse and pass both later checks, otherwise false with the
        /// reason in Error; a null or empty separators array falls back to '/' and '-'.
        /// </summary>
        public bool Parse(string[] tokens, char[] separators) {
            _error = null;

            if (separators == null || separators.GetLength(0) == 0) {
                _separators = new char[] { '/', '-' };
            }
            else {
                _separators = separators;
            }

            // if no command line argument, treat it as /help
            if (tokens.Length == 0) {
                // With no tokens, the option named help is switched on and Parse returns true at
                // once, skipping the mandatory and exclusive-group checks; if no such option
                // exists, those checks still run.
                foreach (CmdLineOption opt in _CmdLineOptions) {
                    if (String.Compare("help", opt.ShortName, true) == 0 || String.Compare("help", opt.LongName, true) == 0) {
                        opt.Value = true;
                        return true;
                    }
                }
            }
            else {
                int i = 0;
                int tokenEndIndex = 0;
                // check all command tokens one by one
                while (i < tokens.Length) {
                    // tokenEndIndex marks the last token that belongs to the current option; it
                    // stays equal to i when the option has no arguments.
                    tokenEndIndex = i;
                    // a valid command token has to start with option separator(s)
                    if (tokens[i].Length < 2 || !IsSeparator(tokens[i][0])) {
                        // A token shorter than two characters, such as a bare '/', or one not
                        // starting with a separator is rejected; break leaves _error set, so the
                        // later checks are skipped.
                        SetError(ParsingError.UnrecognizedOpt, tokens[i]);
                        break;
                    }

                    // find out all tokens for this option
                    for (int j = i + 1; j < tokens.Length; j++) {
                        // Arguments run until the next token that starts with a separator, so a
                        // value beginning with '/' or '-' is read as a new option; for
                        // {"/log","my","file.txt","/i"}, j=1 and j=2 extend tokenEndIndex to 2 and
                        // j=3 stops it.
                        if (tokens[j].Length > 0 && IsSeparator(tokens[j][0])) {
                            tokenEndIndex = j - 1;
                            break;
                        }
                        else {
                            tokenEndIndex = j;
                        }
                    }

                    // FindOption needs the token to be exactly one separator plus a long or short
                    // name, ignoring case, so '--help' is not recognized.
                    CmdLineOption opt = FindOption(tokens[i]);
                    // get option name(without separator(s)) from token
                    string optName = GetOptionName(tokens[i]);
                    // if it's an unknown option, return
                    if (opt == null) {
                        SetError(ParsingError.UnrecognizedOpt, tokens[i]);
                        break;
                    }

                    opt.Token = tokens[i];

                    // if it's duplicated with the previous found options, return
                    if (opt.FoundInCmdLine) {
                        // A second occurrence under either name, such as '/i' after '/install', is
                        // a duplicate, since both names resolve to the same object.
                        SetError(ParsingError.DuplicateOpt, opt.Token);
                        break;
                    }

                    switch (opt.Type) {
                        // for BOOL opt
                        case CmdLineOptionType.Bool:
                            // Any arguments after a Bool option are skipped without error, because
                            // i still jumps past tokenEndIndex.
                            opt.Value = true;
                            break;
                        // for other opts, check if there is at least one argument
                        default:
                            if (tokenEndIndex == i) {
                                // Returns false directly instead of breaking, which also skips the
                                // mandatory and exclusive-group checks.
                                SetError(ParsingError.OptArgMissing, opt.Token);
                                return false;
                            }
                            else {
                                // STRING type option
                                if (opt.Type == CmdLineOptionType.String) {
                                    // concat all the arguments for this opt into one string
                                    StringBuilder sb = new StringBuilder();
                                    // Arguments are joined with single spaces, so the example
                                    // above gives "my file.txt".
                                    for (int j = i + 1; j <= tokenEndIndex; j++) {
                                        if (j > i + 1) {
                                            sb.Append(" ");
                                        }
                                        sb.Append(tokens[j]);
                                    }
                                    opt.Value = sb.ToString();
                                }
                                // STRINGARRAY type option
                                else if (opt.Type == CmdLineOptionType.StringArray) {
                                    // tokenEndIndex - i is the argument count, 2 in the example,
                                    // giving one slot per argument.
                                    string[] values = new string[tokenEndIndex - i];
                                    for (int j = i + 1; j <= tokenEndIndex; j++) {
                                        values[j - i - 1] = tokens[j];
                                    }
                                    opt.Value = values;
                                }
                            }
                            break;
                    }

                    // turn on "found" flag
                    opt.FoundInCmdLine = true;
                    // call FoundOption callback function to give a chance for sub class to handle it
                    FoundOption(opt);
                    // Continues at the first token after this option's arguments.
                    i = tokenEndIndex + 1;
                }
            }

            // check MANDATORY option
            if (_error == null) {
                foreach (CmdLineOption opt in _CmdLineOptions) {
                    if (opt.Mandatory && !opt.FoundInCmdLine) {
                        // Only the first missing option is reported, named by the first separator
                        // plus its long name, such as "/log" with the default separators.
                        SetError(ParsingError.OptMissing, _separators[0] + opt.LongName);
                        break;
                    }
                }

                // check exclusive option group defined at API level
                if (_error == null) {
                    foreach (CmdLineOptExclusiveGroup optGroup in _exclusiveOptGroups) {
                        // The message lists every member's short name in quotes, such as 'i', 'u',
                        // 'ua', while count tallies the members that were found.
                        int count = 0;
                        StringBuilder sb = new StringBuilder();

                        for (int i = 0; i < optGroup.CmdLineOptions.Length; i++) {
                            if (i > 0) {
                                sb.Append(", ");
                            }
                            sb.AppendFormat("'{0}'", optGroup.CmdLineOptions[i].ShortName);
                            if (optGroup.CmdLineOptions[i].FoundInCmdLine) {
                                count++;
                            }
                        }

                        // A mandatory group needs exactly one member present; an optional group
                        // allows zero or one.
                        if (optGroup.Mandatory && count < 1) {
                            _error = String.Format(Strings.GetString("ErrExclusiveOptMissing"), sb.ToString());
                            break;
                        }
                        if (count > 1) {
                            _error = String.Format(Strings.GetString("ErrExclusiveOptMultiSpecified"), sb.ToString());
                            break;
                        }
                    }
                }
            }

            return (_error == null);
        }

        /// <summary>
        /// Hook called after each option is parsed and marked found, before the next token is read;
        /// the base version does nothing.
        /// </summary>
        protected virtual void FoundOption(CmdLineOption opt) {
        }

        // get option name from token, e.g. "/h" -> "h"
        private string GetOptionName(string token) {
            return token.Substring(1);
        }

        // check if a char is any one of the separator(s)
        private bool IsSeparator(char ch) {
            // Linear scan of the separators chosen for the current Parse call.
            foreach (char separator in _separators) {
                if (ch == separator) {
                    return true;
                }
            }
            return false;
        }

        // figure out which option the specified token represents
        private CmdLineOption FindOption(string token) {
            // Options are tried in array order, each with every separator, and the first match
            // wins.
            foreach (CmdLineOption opt in _CmdLineOptions) {
                foreach (char separator in _separators) {
                    if (String.Compare(separator + opt.LongName, token, true) == 0 || String.Compare(separator + opt.ShortName, token, true) == 0) {
                        return opt;
                    }
                }
            }

            return null;
        }

        // set error message
        private void SetError(ParsingError error, string option) {
            // Each case fills a localized template chosen by the error kind, with the offending
            // option text as {0}.
            switch (error) {
                case ParsingError.DuplicateOpt:
                    _error = String.Format(Strings.GetString("ErrDupOpt"), option);
                    break;
                case ParsingError.OptArgMissing:
                    _error = String.Format(Strings.GetString("ErrOptArgMissing"), option);
                    break;
                case ParsingError.OptMissing:
                    _error = String.Format(Strings.GetString("ErrOptMissing"), option);
                    break;
                case ParsingError.UnrecognizedOpt:
                    _error = String.Format(Strings.GetString("ErrUnrecognizedOpt"), option);
                    break;
            }
        }
    }
}
