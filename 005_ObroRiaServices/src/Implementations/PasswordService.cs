/*
 * Generates passwords and passphrases through the native Pwmgr library and scores password
 * strength with Zxcvbn. Generator calls return a result struct whose code is compared with 200 and
 * whose JSON body is deserialized into a GeneratedPassword, and any other code gives null.
 * Strength is a log scale of the estimated crack time, clamped to 1..100, with 0 for empty input.
 * Generator settings are read from and written to persistence on every access.
 */
using ObroRia.Common;
using ObroRia.Encryption;
using ObroRia.Models.Passwords;
using ObroRia.Services.Interfaces;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Zxcvbn;

namespace ObroRia.Services.Implementations {
    public class PasswordService : IPasswordService
    {
        /// <summary>
        /// This is a safeguard as it is entirely possible that as the way we calculate the password strength changes that the RBSuccess code returned can and will change
        /// </summary>
        static int RBResultSuccess = 200;

        internal static class PersistenceKey
        {
            public static readonly string PasswordUserConfiguration = "password_user_configuration";
        }

        private const int ScaleSize = 100;
        private const double ScaleFactor = 5; // this will be relative to the scaleSize and what number exactly should be min
        private const double ExponentFactor = 3.1709791983764586e-08;

        private Zxcvbn.Zxcvbn _strengthCalculator = null;
        /// <summary>
        /// Created on first use and then reused, so the Zxcvbn setup cost is paid once per
        /// instance.
        /// </summary>
        private Zxcvbn.Zxcvbn StrengthCalculator => _strengthCalculator ?? (_strengthCalculator = new Zxcvbn.Zxcvbn(Translation.English));

        private IPersistenceService PersistenceService { get; set; }

        private List<double> DefaultStrengthScale { get; set; }

        public PasswordGeneratorSettings UserConfiguration
        {
            get
            {
                // Not cached: each read goes to persistence, and a missing value gives fresh
                // defaults that are not stored until the setter runs.
                var result = PersistenceService.GetObject<PasswordGeneratorSettings>(PersistenceKey.PasswordUserConfiguration);
                if (!result.IsSuccess)
                {
                    return new PasswordGeneratorSettings(true, 18, 2, 2, 0, 4, "-");
                }
                return result.Value;
            }
            set
            {
                PersistenceService.Persist(PersistenceKey.PasswordUserConfiguration, value);
            }
        }

        public PasswordService(IPersistenceService persistenceService)
        {
            PersistenceService = persistenceService;
            // Dependencies are loaded before the library is initialised, and every new instance
            // repeats both calls.
            Pwmgr.LoadDependencies();
            Pwmgr.initialise_library();            
        }

        public GeneratedPassword GeneratePassphrase(int numWords, string separator)
        {
            // Any code other than 200 returns null, so callers get null instead of an error.
            RBResultStruct result = Pwmgr.generate_passphrase(numWords, separator).ToRBResultStruct();
            if (result.code == RBResultSuccess)
            {
                var generatedPassword = JsonConvert.DeserializeObject<GeneratedPassword>(result.body);
                return generatedPassword;
            }
            return null;
        }

        public GeneratedPassword GeneratePassword(int length, int digits, int capitals, int symbols)
        {
            RBResultStruct result = Pwmgr.generate_password(length, digits, capitals, symbols).ToRBResultStruct();
            if (result.code == RBResultSuccess)
            {
                var generatedPassword = JsonConvert.DeserializeObject<GeneratedPassword>(result.body);
                return generatedPassword;
            }
            return null;
        }

        public int GetPasswordStrength(DisposableString password)
        {
            char[] chars = password.GetChars();
            string echoPassword = new string(chars);
            // The char buffer from GetChars is zeroed once it has been copied into the string used
            // for scoring.
            Array.Clear(chars, 0, chars.Length);
            return GetPasswordStrengthString(echoPassword);

        }

        // we use the zxcvbn library to provide this
        public int GetPasswordStrengthString(string password)
        {
            if (!string.IsNullOrEmpty(password))
            {
                var result = StrengthCalculator.EvaluatePassword(password);

                // Score is 5 times log10 of the crack time, truncated toward zero: 1e6 gives 30,
                // 1000 gives 15, 1e25 gives 125, which the check below caps at 100, and 0.5 gives
                // -1, which is raised to 1.
                var score = (int) (ScaleFactor * Math.Log10(result.CrackTime));

                if (score < 1)
                {
                    return 1;
                }
                if (score > ScaleSize)
                {
                    return ScaleSize;
                }
                return score;
            }
            // Null or empty passwords score 0, below the minimum of 1 that any non-empty password
            // gets.
            return 0;
        }
    }
}
