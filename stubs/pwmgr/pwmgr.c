/*
 * Stand-in for the product's native crypto library pwmgr.dll, which is not in the tree: a small
 * replacement written from its callers (003_ObroRiaEncryption/src/Pwmgr.cs declares the surface;
 * 005 EncryptionService and PasswordService parse the results). Built by stubs/build.sh with
 * Debian's libsodium and OpenSSL into stubs/out/pwmgr.dll.so, the name DllImport("pwmgr.dll")
 * finds on Linux.
 *
 * Every export returns {int code; void *result} by value: code 200 on success, result a malloc'd
 * NUL-terminated UTF-8 string (an error message on failure) that free_string releases.
 * check_initialised and wipe_keyring return static strings, which free_string leaves alone.
 *
 * JSON written here (lowercase snake-case names) for models that 004 ObroRia.Models.Encryption holds:
 *   M1Result                   {"m1": hex, "k": hex}                        (k = SRP session key K)
 *   SecretMessage              {"key": base64url no padding, "encrypted_data": {"ciphertext","nonce"}}
 *   ServerCertificate          {"private_key": PKCS#8 PEM, "pem_certificate": X.509 PEM}
 *   TransportNonces            {"header": integer, "body": integer}        (read by initialise_transport_nonces)
 *   EncryptedTransportMessage  {"ciphertext": base64(ct||tag), "nonce": base64}
 *   DecryptedTransportMessage  {"message": plaintext text}
 * and for the models 004 already has: KeyRing (EncryptionKeys.cs), EncryptedData {"ciphertext","nonce"}
 * (base64), SrpVerifier, GeneratedPassword {"password","strength"}, PasswordStrength;
 * decrypt_data / decrypt_secret_message give {"message": base64 of the plaintext}; generate_otp gives
 * {"password": "123456"}; convert_pem_pkcs12 gives {"public_cert": base64 PKCS#12, empty password}.
 *
 * Keys: the wrapping key is scrypt (crypto_pwhash_scryptsalsa208sha256, the caller's work factors)
 * of passphrase | 0x00 | new device key, salted with BLAKE2b-256 of the salt. The key ring holds a
 * crypto_box key pair and a random vault key, both sealed with crypto_secretbox; an item's key is
 * BLAKE2b of its item_id keyed with the vault key. SRP-6a and the transport cipher use these
 * wire conventions (RFC 5054 2048-bit group, SHA-256; AES-256-GCM with key SHA-256(K | label)).
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <limits.h>
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sodium.h>
#include <openssl/bn.h>
#include <openssl/evp.h>
#include <openssl/hmac.h>
#include <openssl/pem.h>
#include <openssl/pkcs12.h>
#include <openssl/x509v3.h>

#define EXPORT __attribute__((visibility("default")))

typedef struct { int code; void *result; } ExternalResult;

enum { OK = 200, BAD_INPUT = 400, DENIED = 401, FAILED = 500 };

static char OUT_OF_MEMORY[] = "out of memory", RING_OPEN[] = "key ring initialised",
            RING_CLOSED[] = "key ring not initialised", RING_WIPED[] = "key ring wiped";

static ExternalResult answer(int code, char *text)
{
    ExternalResult r = { text ? code : FAILED, text ? text : OUT_OF_MEMORY };
    return r;
}

/* A copy of message, as the result of a call that has nothing else to give or that failed. */
static ExternalResult say(int code, const char *message) { return answer(code, strdup(message)); }

static ExternalResult answerf(int code, const char *format, ...)
{
    char *text = NULL;
    va_list args;
    va_start(args, format);
    if (vasprintf(&text, format, args) < 0)
        text = NULL;
    va_end(args);
    return answer(code, text);
}

#define S(s) ((s) ? (const char *)(s) : "")

/* ---------- state ---------- */

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t timer_cond;
static pthread_once_t once = PTHREAD_ONCE_INIT;

static struct { int open; unsigned char pk[32], sk[32], sym[32]; } ring;
static struct { BIGNUM *a, *A; unsigned char m2[32]; int have_a, have_m2; } srp;
static struct { unsigned long long header, body; } nonces;
static struct { int on; struct timespec deadline; void (*callback)(void); } timer;

static BIGNUM *N, *G;
static BN_CTX *bn;

static const char N_HEX[] =
    "AC6BDB41324A9A9BF166DE5E1389582FAF72B6651987EE07FC3192943DB56050"
    "A37329CBB4A099ED8193E0757767A13DD52312AB4B03310DCD7F48A9DA04FD50"
    "E8083969EDB767B0CF6095179A163AB3661A05FBD5FAAAE82918A9962F0B93B8"
    "55F97993EC975EEAA80D740ADBF4FF747359D041D5C33EA71D281E446B14773B"
    "CA97B43A23FB801676BD207A436C6481F1D2B9078717461A5B9D32E688F87748"
    "544523B524B0D57D5EA77A2775D2ECFA032CFBDBF52FB3786160279004E57AE6"
    "AF874E7303CE53299CCC041C7BC308D82A5698F3A8D0C38271AE35F8E9DBFBB6"
    "94B5C803D89F7AE435DE236D525F54759B65E372FCD68EF20FA7111F9E4AFF73";

/* Also stops the lock timer: a wiped key ring leaves it nothing to lock. */
static void wipe_ring_locked(void)
{
    sodium_memzero(&ring, sizeof ring);
    timer.on = 0;
}

/* Waits for the deadline that change_keyring_timeout sets; when it passes unreset, wipes the key
 * ring and calls the vault lock callback. */
static void *timer_main(void *unused)
{
    (void)unused;
    pthread_mutex_lock(&lock);
    for (;;) {
        if (!timer.on) {
            pthread_cond_wait(&timer_cond, &lock);
            continue;
        }
        struct timespec now;
        clock_gettime(CLOCK_MONOTONIC, &now);
        if (now.tv_sec < timer.deadline.tv_sec ||
            (now.tv_sec == timer.deadline.tv_sec && now.tv_nsec < timer.deadline.tv_nsec)) {
            pthread_cond_timedwait(&timer_cond, &lock, &timer.deadline);
            continue;
        }
        wipe_ring_locked();
        void (*callback)(void) = timer.callback;
        pthread_mutex_unlock(&lock);
        if (callback)
            callback();
        pthread_mutex_lock(&lock);
    }
    return NULL;
}

static void initialise_once(void)
{
    if (sodium_init() < 0)
        abort();
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(&timer_cond, &attr);
    bn = BN_CTX_new();
    BN_hex2bn(&N, N_HEX);
    G = BN_new();
    BN_set_word(G, 2);
    srp.a = BN_new();
    srp.A = BN_new();
    pthread_t thread;
    if (pthread_create(&thread, NULL, timer_main, NULL) == 0)
        pthread_detach(thread);
}

#define READY() pthread_once(&once, initialise_once)

/* ---------- JSON, base64 and hex ---------- */

/* The value of key in the JSON object at obj (its own members only), or NULL. */
static const char *jget(const char *obj, const char *key)
{
    if (!obj)
        return NULL;
    while (isspace((unsigned char)*obj))
        obj++;
    if (*obj != '{')
        return NULL;
    size_t keylen = strlen(key);
    int depth = 0;
    for (const char *p = obj; *p; p++) {
        if (*p == '"') {
            const char *start = ++p;
            while (*p && *p != '"')
                p += (*p == '\\' && p[1]) ? 2 : 1;
            if (!*p)
                return NULL;
            if (depth == 1 && (size_t)(p - start) == keylen && !memcmp(start, key, keylen)) {
                const char *q = p + 1;
                while (isspace((unsigned char)*q))
                    q++;
                if (*q == ':') {
                    for (q++; isspace((unsigned char)*q); q++)
                        ;
                    return q;
                }
            }
        } else if (*p == '{' || *p == '[') {
            depth++;
        } else if ((*p == '}' || *p == ']') && --depth == 0) {
            return NULL;
        }
    }
    return NULL;
}

/* The JSON string at v, unescaped, in a malloc'd buffer; NULL when v is not a string. */
static char *jstr(const char *v)
{
    if (!v || *v != '"')
        return NULL;
    char *out = malloc(strlen(v) + 1), *o = out;
    if (!out)
        return NULL;
    for (v++; *v && *v != '"'; v++) {
        if (*v != '\\') {
            *o++ = *v;
            continue;
        }
        switch (*++v) {
        case 'n': *o++ = '\n'; break;
        case 't': *o++ = '\t'; break;
        case 'r': *o++ = '\r'; break;
        case 'b': *o++ = '\b'; break;
        case 'f': *o++ = '\f'; break;
        case 'u': {
            unsigned int c;
            if (sscanf(v + 1, "%4x", &c) != 1 || !c)
                goto bad;
            v += 4;
            if (c < 0x80) {
                *o++ = (char)c;
            } else if (c < 0x800) {
                *o++ = (char)(0xC0 | c >> 6);
                *o++ = (char)(0x80 | (c & 0x3F));
            } else {
                *o++ = (char)(0xE0 | c >> 12);
                *o++ = (char)(0x80 | ((c >> 6) & 0x3F));
                *o++ = (char)(0x80 | (c & 0x3F));
            }
            break;
        }
        case '\0': goto bad;
        default: *o++ = *v; break;
        }
    }
    if (*v != '"')
        goto bad;
    *o = '\0';
    return out;
bad:
    free(out);
    return NULL;
}

static int jnum(const char *v, long long *out)
{
    char *end;
    if (!v || !(isdigit((unsigned char)*v) || *v == '-'))
        return 0;
    *out = strtoll(v, &end, 10);
    return end != v;
}

/* s (len bytes) as a quoted-content JSON string, in a malloc'd buffer. */
static char *jesc(const char *s, size_t len)
{
    char *out = malloc(len * 6 + 1), *o = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < len; i++) {
        unsigned char c = (unsigned char)s[i];
        if (c == '"' || c == '\\') {
            *o++ = '\\';
            *o++ = (char)c;
        } else if (c == '\n') {
            *o++ = '\\';
            *o++ = 'n';
        } else if (c < 0x20) {
            o += sprintf(o, "\\u%04x", c);
        } else {
            *o++ = (char)c;
        }
    }
    *o = '\0';
    return out;
}

static char *b64v(const unsigned char *bin, size_t len, int variant)
{
    size_t size = sodium_base64_encoded_len(len, variant);
    char *out = malloc(size);
    return out ? sodium_bin2base64(out, size, bin, len, variant) : NULL;
}

static char *b64(const unsigned char *bin, size_t len) { return b64v(bin, len, sodium_base64_VARIANT_ORIGINAL); }

/* Decodes base64 into a malloc'd buffer; NULL when s is not base64. */
static unsigned char *unb64v(const char *s, size_t *len, int variant)
{
    if (!s)
        return NULL;
    size_t max = strlen(s) * 3 / 4 + 1;
    unsigned char *out = malloc(max);
    if (out && sodium_base642bin(out, max, s, strlen(s), " \r\n", len, NULL, variant) != 0) {
        free(out);
        out = NULL;
    }
    return out;
}

static unsigned char *unb64(const char *s, size_t *len) { return unb64v(s, len, sodium_base64_VARIANT_ORIGINAL); }

/* Decodes the base64 string at JSON value v into exactly want bytes. */
static int jbytes(const char *v, unsigned char *out, size_t want)
{
    char *s = jstr(v);
    size_t len = 0;
    unsigned char *bin = unb64(s, &len);
    int ok = bin && len == want;
    if (ok)
        memcpy(out, bin, want);
    if (bin)
        sodium_memzero(bin, len);
    free(bin);
    free(s);
    return ok;
}

static char *hex(const unsigned char *bin, size_t len)
{
    char *out = malloc(len * 2 + 1);
    return out ? sodium_bin2hex(out, len * 2 + 1, bin, len) : NULL;
}

static int unhex(const char *s, unsigned char *out, size_t max, size_t *len)
{
    const char *end;
    return s && *s && sodium_hex2bin(out, max, s, strlen(s), NULL, len, &end) == 0 && *end == '\0';
}

/* ---------- keys ---------- */

/* The 32-byte key derived from passphrase and new device key with scrypt (the given work
 * factors); the salt of any length is hashed to the 32 bytes scrypt takes. */
static int derive(unsigned char key[32], const char *passphrase, const char *ndk,
                  const unsigned char *salt, size_t saltlen, int opslimit, int memlimit)
{
    if (opslimit <= 0 || memlimit <= 0)
        return -1;
    size_t plen = strlen(passphrase), nlen = strlen(ndk);
    unsigned char salt32[crypto_pwhash_scryptsalsa208sha256_SALTBYTES];
    unsigned char *input = malloc(plen + nlen + 1);
    if (!input)
        return -1;
    memcpy(input, passphrase, plen);
    input[plen] = 0;
    memcpy(input + plen + 1, ndk, nlen);
    crypto_generichash(salt32, sizeof salt32, salt, saltlen, NULL, 0);
    int rc = crypto_pwhash_scryptsalsa208sha256(key, 32, (const char *)input, plen + nlen + 1, salt32,
                                                (unsigned long long)opslimit, (size_t)memlimit);
    sodium_memzero(input, plen + nlen + 1);
    free(input);
    return rc;
}

/* Seals the box secret key and the vault key under a key from the passphrase and device key;
 * returns the KeyRing JSON. */
static char *wrap_ring(const unsigned char pk[32], const unsigned char sk[32], const unsigned char sym[32],
                       const char *passphrase, const char *ndk, int opslimit, int memlimit)
{
    unsigned char salt[32], key[32], n1[24], n2[24], c1[48], c2[48];
    randombytes_buf(salt, sizeof salt);
    if (derive(key, passphrase, ndk, salt, sizeof salt, opslimit, memlimit) != 0)
        return NULL;
    randombytes_buf(n1, sizeof n1);
    randombytes_buf(n2, sizeof n2);
    crypto_secretbox_easy(c1, sk, 32, n1, key);
    crypto_secretbox_easy(c2, sym, 32, n2, key);
    sodium_memzero(key, sizeof key);
    char *p = b64(pk, 32), *d1 = b64(c1, 48), *e1 = b64(n1, 24), *s1 = b64(salt, 32), *d2 = b64(c2, 48),
         *e2 = b64(n2, 24), *out = NULL;
    if (p && d1 && e1 && s1 && d2 && e2 &&
        asprintf(&out, "{\"pk\":\"%s\",\"skencrypted\":{\"data\":\"%s\",\"nonce\":\"%s\",\"salt\":\"%s\"},"
                       "\"symencrypted\":{\"data\":\"%s\",\"nonce\":\"%s\"},"
                       "\"work_factors\":{\"memlimit\":%d,\"opslimit\":%d}}",
                 p, d1, e1, s1, d2, e2, memlimit, opslimit) < 0)
        out = NULL;
    free(p), free(d1), free(e1), free(s1), free(d2), free(e2);
    return out;
}

/* Opens a KeyRing JSON; NULL on success, else the reason. */
static const char *open_ring(const char *keys, const char *passphrase, const char *ndk,
                             unsigned char pk[32], unsigned char sk[32], unsigned char sym[32])
{
    const char *ske = jget(keys, "skencrypted"), *syme = jget(keys, "symencrypted"), *wf = jget(keys, "work_factors");
    unsigned char salt[32], n1[24], n2[24], c1[48], c2[48], key[32], check[32];
    long long ops, mem;
    if (!jbytes(jget(keys, "pk"), pk, 32) || !jbytes(jget(ske, "data"), c1, 48) || !jbytes(jget(ske, "nonce"), n1, 24) ||
        !jbytes(jget(ske, "salt"), salt, 32) || !jbytes(jget(syme, "data"), c2, 48) || !jbytes(jget(syme, "nonce"), n2, 24) ||
        !jnum(jget(wf, "opslimit"), &ops) || !jnum(jget(wf, "memlimit"), &mem) || ops > INT32_MAX || mem > INT32_MAX)
        return "malformed key ring";
    if (derive(key, passphrase, ndk, salt, sizeof salt, (int)ops, (int)mem) != 0)
        return "key derivation failed";
    int bad = crypto_secretbox_open_easy(sk, c1, 48, n1, key) != 0 || crypto_secretbox_open_easy(sym, c2, 48, n2, key) != 0;
    sodium_memzero(key, sizeof key);
    if (!bad) {
        crypto_scalarmult_base(check, sk);
        bad = sodium_memcmp(check, pk, 32) != 0;
    }
    if (bad) {
        sodium_memzero(sk, 32);
        sodium_memzero(sym, 32);
        return "wrong passphrase or new device key";
    }
    return NULL;
}

EXPORT int fake_pwgmr(void) { return 1; }

EXPORT void free_string(void *s)
{
    if (s != OUT_OF_MEMORY && s != RING_OPEN && s != RING_CLOSED && s != RING_WIPED)
        free(s);
}

EXPORT void initialise_library(void) { READY(); }

EXPORT ExternalResult generate_keys(const char *passphrase, const char *ndk, int opslimit, int memlimit)
{
    READY();
    unsigned char pk[32], sk[32], sym[32];
    crypto_box_keypair(pk, sk);
    crypto_secretbox_keygen(sym);
    char *out = wrap_ring(pk, sk, sym, S(passphrase), S(ndk), opslimit, memlimit);
    sodium_memzero(sk, 32);
    sodium_memzero(sym, 32);
    return out ? answer(OK, out) : say(BAD_INPUT, "key generation failed (work factors?)");
}

EXPORT ExternalResult init(const char *keys, const char *passphrase, const char *ndk)
{
    READY();
    unsigned char pk[32], sk[32], sym[32];
    const char *why = open_ring(S(keys), S(passphrase), S(ndk), pk, sk, sym);
    if (why)
        return say(DENIED, why);
    pthread_mutex_lock(&lock);
    memcpy(ring.pk, pk, 32);
    memcpy(ring.sk, sk, 32);
    memcpy(ring.sym, sym, 32);
    ring.open = 1;
    pthread_mutex_unlock(&lock);
    sodium_memzero(sk, 32);
    sodium_memzero(sym, 32);
    return say(OK, "key ring initialised");
}

EXPORT ExternalResult verify_passphrase(const char *keys, const char *passphrase, const char *ndk)
{
    READY();
    unsigned char pk[32], sk[32], sym[32];
    const char *why = open_ring(S(keys), S(passphrase), S(ndk), pk, sk, sym);
    sodium_memzero(sk, 32);
    sodium_memzero(sym, 32);
    return why ? say(DENIED, why) : say(OK, "passphrase verified");
}

EXPORT ExternalResult change_passphrase(const char *keys, const char *passphrase, const char *ndk,
                                        const char *new_passphrase, const char *new_ndk, int opslimit, int memlimit)
{
    READY();
    unsigned char pk[32], sk[32], sym[32];
    const char *why = open_ring(S(keys), S(passphrase), S(ndk), pk, sk, sym);
    if (why)
        return say(DENIED, why);
    char *out = wrap_ring(pk, sk, sym, S(new_passphrase), S(new_ndk), opslimit, memlimit);
    sodium_memzero(sk, 32);
    sodium_memzero(sym, 32);
    return out ? answer(OK, out) : say(BAD_INPUT, "re-keying failed (work factors?)");
}

EXPORT ExternalResult check_initialised(void)
{
    READY();
    pthread_mutex_lock(&lock);
    int open = ring.open;
    pthread_mutex_unlock(&lock);
    return answer(open ? OK : DENIED, open ? RING_OPEN : RING_CLOSED);
}

EXPORT ExternalResult wipe_keyring(void)
{
    READY();
    pthread_mutex_lock(&lock);
    wipe_ring_locked();
    pthread_mutex_unlock(&lock);
    return answer(OK, RING_WIPED);
}

EXPORT void update_vault_lock_callback(void (*callback)(void))
{
    READY();
    pthread_mutex_lock(&lock);
    timer.callback = callback;
    pthread_mutex_unlock(&lock);
}

EXPORT ExternalResult change_keyring_timeout(int seconds)
{
    READY();
    pthread_mutex_lock(&lock);
    timer.on = seconds > 0;
    clock_gettime(CLOCK_MONOTONIC, &timer.deadline);
    timer.deadline.tv_sec += seconds > 0 ? seconds : 0;
    pthread_cond_signal(&timer_cond);
    pthread_mutex_unlock(&lock);
    return seconds > 0 ? answerf(OK, "key ring locks after %d s", seconds) : say(OK, "key ring lock disabled");
}

/* ---------- vault data and secret messages ---------- */

/* Seals plaintext under key; returns the EncryptedData JSON members (without braces). */
static char *seal(const unsigned char key[32], const char *plain)
{
    size_t len = strlen(plain);
    unsigned char nonce[24], *box = malloc(len + crypto_secretbox_MACBYTES);
    if (!box)
        return NULL;
    randombytes_buf(nonce, sizeof nonce);
    crypto_secretbox_easy(box, (const unsigned char *)plain, len, nonce, key);
    char *c = b64(box, len + crypto_secretbox_MACBYTES), *n = b64(nonce, 24), *out = NULL;
    if (c && n && asprintf(&out, "\"ciphertext\":\"%s\",\"nonce\":\"%s\"", c, n) < 0)
        out = NULL;
    free(box), free(c), free(n);
    return out;
}

/* Opens EncryptedData JSON under key; returns {"message": base64 of the plaintext}. */
static ExternalResult unseal(const unsigned char key[32], const char *json)
{
    char *cs = jstr(jget(json, "ciphertext"));
    unsigned char nonce[24];
    size_t len = 0;
    unsigned char *box = unb64(cs, &len);
    free(cs);
    if (!box || len < crypto_secretbox_MACBYTES || !jbytes(jget(json, "nonce"), nonce, 24)) {
        free(box);
        return say(BAD_INPUT, "malformed encrypted data");
    }
    unsigned char *plain = malloc(len - crypto_secretbox_MACBYTES + 1);
    int bad = !plain || crypto_secretbox_open_easy(plain, box, len, nonce, key) != 0;
    free(box);
    if (bad) {
        free(plain);
        return say(DENIED, "decryption failed");
    }
    char *message = b64(plain, len - crypto_secretbox_MACBYTES);
    sodium_memzero(plain, len - crypto_secretbox_MACBYTES);
    free(plain);
    ExternalResult r = message ? answerf(OK, "{\"message\":\"%s\"}", message) : say(FAILED, "out of memory");
    free(message);
    return r;
}

/* The per-item key: BLAKE2b of item_id keyed with the vault key; 0 when no key ring is open. */
static int item_key(unsigned char key[32], const char *item_id)
{
    pthread_mutex_lock(&lock);
    int open = ring.open;
    if (open)
        crypto_generichash(key, 32, (const unsigned char *)item_id, strlen(item_id), ring.sym, 32);
    pthread_mutex_unlock(&lock);
    return open;
}

EXPORT ExternalResult encrypt_data(const char *data, const char *item_id)
{
    READY();
    unsigned char key[32];
    if (!item_key(key, S(item_id)))
        return say(DENIED, "key ring not initialised");
    char *members = seal(key, S(data));
    sodium_memzero(key, 32);
    ExternalResult r = members ? answerf(OK, "{%s}", members) : say(FAILED, "out of memory");
    free(members);
    return r;
}

EXPORT ExternalResult decrypt_data(const char *data, const char *item_id)
{
    READY();
    unsigned char key[32];
    if (!item_key(key, S(item_id)))
        return say(DENIED, "key ring not initialised");
    ExternalResult r = unseal(key, S(data));
    sodium_memzero(key, 32);
    return r;
}

EXPORT ExternalResult encrypt_secret_message(const char *message)
{
    READY();
    unsigned char key[32];
    crypto_secretbox_keygen(key);
    char *members = seal(key, S(message)), *k = b64v(key, 32, sodium_base64_VARIANT_URLSAFE_NO_PADDING);
    sodium_memzero(key, 32);
    ExternalResult r = members && k ? answerf(OK, "{\"key\":\"%s\",\"encrypted_data\":{%s}}", k, members)
                                    : say(FAILED, "out of memory");
    free(members), free(k);
    return r;
}

EXPORT ExternalResult decrypt_secret_message(const char *key, const char *message)
{
    READY();
    size_t len = 0;
    unsigned char *k = unb64v(key, &len, sodium_base64_VARIANT_URLSAFE_NO_PADDING);
    if (!k || len != 32) {
        free(k);
        return say(BAD_INPUT, "malformed secret message key");
    }
    ExternalResult r = unseal(k, S(message));
    sodium_memzero(k, 32);
    free(k);
    return r;
}

/* ---------- SRP-6a, client side (RFC 5054 2048-bit group, g = 2, SHA-256) ---------- */

static void pad(const BIGNUM *x, unsigned char out[256]) { BN_bn2binpad(x, out, 256); }

static BIGNUM *hash_bn(const unsigned char h[32]) { return BN_bin2bn(h, 32, NULL); }

/* Lowercase hex of the big-endian bytes of x, without left padding. */
static char *bn_hex(const BIGNUM *x)
{
    unsigned char buf[256];
    int len = BN_bn2bin(x, buf);
    return len ? hex(buf, (size_t)len) : strdup("00");
}

/* x = H(salt_srp | H(I | ":" | scrypt(passphrase, device key, salt_slow_hash))). */
static BIGNUM *srp_x(const char *user, const char *passphrase, const char *ndk, const unsigned char *salt_srp,
                     size_t srp_len, const unsigned char *salt_slow, size_t slow_len, int opslimit, int memlimit)
{
    unsigned char slow[32], inner[32], x[32];
    if (derive(slow, passphrase, ndk, salt_slow, slow_len, opslimit, memlimit) != 0)
        return NULL;
    crypto_hash_sha256_state st;
    crypto_hash_sha256_init(&st);
    crypto_hash_sha256_update(&st, (const unsigned char *)user, strlen(user));
    crypto_hash_sha256_update(&st, (const unsigned char *)":", 1);
    crypto_hash_sha256_update(&st, slow, 32);
    crypto_hash_sha256_final(&st, inner);
    crypto_hash_sha256_init(&st);
    crypto_hash_sha256_update(&st, salt_srp, srp_len);
    crypto_hash_sha256_update(&st, inner, 32);
    crypto_hash_sha256_final(&st, x);
    sodium_memzero(slow, 32);
    BIGNUM *r = hash_bn(x);
    sodium_memzero(x, 32);
    return r;
}

EXPORT ExternalResult srp_calculate_verifier(const char *user, const char *passphrase, const char *ndk,
                                             int opslimit, int memlimit)
{
    READY();
    unsigned char salt_srp[16], salt_slow[16];
    randombytes_buf(salt_srp, 16);
    randombytes_buf(salt_slow, 16);
    BIGNUM *x = srp_x(S(user), S(passphrase), S(ndk), salt_srp, 16, salt_slow, 16, opslimit, memlimit);
    if (!x)
        return say(BAD_INPUT, "key derivation failed (work factors?)");
    BIGNUM *v = BN_new();
    pthread_mutex_lock(&lock);
    BN_mod_exp(v, G, x, N, bn);
    pthread_mutex_unlock(&lock);
    BN_clear_free(x);
    char *email = jesc(S(user), strlen(S(user))), *vh = bn_hex(v), *s1 = hex(salt_slow, 16), *s2 = hex(salt_srp, 16);
    ExternalResult r = email && vh && s1 && s2
        ? answerf(OK, "{\"email\":\"%s\",\"salt_slow_hash\":\"%s\",\"salt_srp\":\"%s\",\"verifier\":\"%s\","
                      "\"work_factors\":{\"memlimit\":%d,\"opslimit\":%d}}", email, s1, s2, vh, memlimit, opslimit)
        : say(FAILED, "out of memory");
    BN_free(v);
    free(email), free(vh), free(s1), free(s2);
    return r;
}

EXPORT ExternalResult srp_calculate_A(void)
{
    READY();
    unsigned char a[32];
    randombytes_buf(a, 32);
    pthread_mutex_lock(&lock);
    BN_bin2bn(a, 32, srp.a);
    BN_mod_exp(srp.A, G, srp.a, N, bn);
    srp.have_a = 1;
    srp.have_m2 = 0;
    char *A = bn_hex(srp.A);
    pthread_mutex_unlock(&lock);
    sodium_memzero(a, 32);
    return answer(OK, A);
}

EXPORT ExternalResult srp_calculate_m1(const char *user, const char *passphrase, const char *ndk, const char *srp_salt,
                                       const char *slow_hash_salt, const char *B_hex, int opslimit, int memlimit)
{
    READY();
    unsigned char salt_srp[256], salt_slow[256];
    size_t srp_len = 0, slow_len = 0;
    BIGNUM *B = NULL;
    if (!unhex(srp_salt, salt_srp, sizeof salt_srp, &srp_len) || !unhex(slow_hash_salt, salt_slow, sizeof salt_slow, &slow_len) ||
        !B_hex || !*B_hex || BN_hex2bn(&B, B_hex) != (int)strlen(B_hex)) {
        BN_free(B);
        return say(BAD_INPUT, "malformed salt or B");
    }
    BIGNUM *x = srp_x(S(user), S(passphrase), S(ndk), salt_srp, srp_len, salt_slow, slow_len, opslimit, memlimit);
    if (!x) {
        BN_free(B);
        return say(BAD_INPUT, "key derivation failed (work factors?)");
    }
    unsigned char pA[256], pB[256], pG[256], pS[256], h[32], hN[32], hG[32], hI[32], K[32], M1[32];
    BIGNUM *u = NULL, *k = NULL, *t = BN_new(), *base = BN_new(), *exp = BN_new(), *S_ = BN_new();
    const char *why = NULL;
    pthread_mutex_lock(&lock);
    BN_mod(t, B, N, bn);
    if (!srp.have_a) {
        why = "srp_calculate_A was not called";
    } else if (BN_is_zero(t)) {
        why = "invalid B";
    } else {
        pad(srp.A, pA);
        pad(B, pB);
        pad(G, pG);
        crypto_hash_sha256_state st;
        crypto_hash_sha256_init(&st);
        crypto_hash_sha256_update(&st, pA, 256);
        crypto_hash_sha256_update(&st, pB, 256);
        crypto_hash_sha256_final(&st, h);
        u = hash_bn(h);
        unsigned char nbytes[256]; /* N is 256 bytes already: k = H(N | PAD(g)) */
        pad(N, nbytes);
        crypto_hash_sha256_init(&st);
        crypto_hash_sha256_update(&st, nbytes, 256);
        crypto_hash_sha256_update(&st, pG, 256);
        crypto_hash_sha256_final(&st, h);
        k = hash_bn(h);
        if (BN_is_zero(u)) {
            why = "invalid u";
        } else {
            /* S = (B - k * g^x) ^ (a + u * x) mod N */
            BN_mod_exp(t, G, x, N, bn);
            BN_mod_mul(t, k, t, N, bn);
            BN_mod_sub(base, B, t, N, bn);
            BN_mul(exp, u, x, bn);
            BN_add(exp, exp, srp.a);
            BN_mod_exp(S_, base, exp, N, bn);
            pad(S_, pS);
            crypto_hash_sha256(K, pS, 256);
            crypto_hash_sha256(hN, nbytes, 256);
            crypto_hash_sha256(hG, pG, 256);
            for (int i = 0; i < 32; i++)
                hN[i] ^= hG[i];
            crypto_hash_sha256(hI, (const unsigned char *)S(user), strlen(S(user)));
            crypto_hash_sha256_init(&st);
            crypto_hash_sha256_update(&st, hN, 32);
            crypto_hash_sha256_update(&st, hI, 32);
            crypto_hash_sha256_update(&st, salt_srp, srp_len);
            crypto_hash_sha256_update(&st, pA, 256);
            crypto_hash_sha256_update(&st, pB, 256);
            crypto_hash_sha256_update(&st, K, 32);
            crypto_hash_sha256_final(&st, M1);
            crypto_hash_sha256_init(&st);
            crypto_hash_sha256_update(&st, pA, 256);
            crypto_hash_sha256_update(&st, M1, 32);
            crypto_hash_sha256_update(&st, K, 32);
            crypto_hash_sha256_final(&st, srp.m2);
            srp.have_m2 = 1;
        }
    }
    pthread_mutex_unlock(&lock);
    BN_clear_free(x), BN_free(B), BN_free(u), BN_free(k), BN_free(t), BN_clear_free(base), BN_clear_free(exp), BN_clear_free(S_);
    sodium_memzero(pS, sizeof pS);
    if (why)
        return say(BAD_INPUT, why);
    char *m1 = hex(M1, 32), *kh = hex(K, 32);
    sodium_memzero(K, 32);
    ExternalResult r = m1 && kh ? answerf(OK, "{\"m1\":\"%s\",\"k\":\"%s\"}", m1, kh) : say(FAILED, "out of memory");
    free(m1);
    if (kh)
        sodium_memzero(kh, 64);
    free(kh);
    return r;
}

EXPORT ExternalResult srp_verifiy_m2(const char *m2)
{
    READY();
    unsigned char given[32];
    size_t len = 0;
    pthread_mutex_lock(&lock);
    int ok = srp.have_m2 && unhex(m2, given, sizeof given, &len) && len == 32 && sodium_memcmp(given, srp.m2, 32) == 0;
    pthread_mutex_unlock(&lock);
    return ok ? say(OK, "server proof verified") : say(DENIED, "server proof does not match");
}

/* ---------- certificates ---------- */

static char *bio_text(BIO *bio)
{
    char *data;
    long len = BIO_get_mem_data(bio, &data);
    return len > 0 ? jesc(data, (size_t)len) : NULL;
}

/* An RSA key and a self-signed certificate for localhost / 127.0.0.1, valid ten years. */
static int make_certificate(int size, EVP_PKEY **key, X509 **cert)
{
    *key = size >= 1024 && size <= 16384 ? EVP_RSA_gen((unsigned int)size) : NULL;
    *cert = X509_new();
    if (!*key || !*cert)
        return 0;
    unsigned char serial[8];
    randombytes_buf(serial, sizeof serial);
    serial[0] &= 0x7F;
    BIGNUM *s = BN_bin2bn(serial, sizeof serial, NULL);
    BN_to_ASN1_INTEGER(s, X509_get_serialNumber(*cert));
    BN_free(s);
    X509_set_version(*cert, 2);
    X509_gmtime_adj(X509_getm_notBefore(*cert), -3600);
    X509_gmtime_adj(X509_getm_notAfter(*cert), 10L * 365 * 24 * 3600);
    X509_set_pubkey(*cert, *key);
    X509_NAME *name = X509_get_subject_name(*cert);
    X509_NAME_add_entry_by_txt(name, "CN", MBSTRING_ASC, (const unsigned char *)"localhost", -1, -1, 0);
    X509_set_issuer_name(*cert, name);
    X509V3_CTX ctx;
    X509V3_set_ctx_nodb(&ctx);
    X509V3_set_ctx(&ctx, *cert, *cert, NULL, NULL, 0);
    X509_EXTENSION *ext = X509V3_EXT_conf_nid(NULL, &ctx, NID_subject_alt_name, "DNS:localhost,IP:127.0.0.1");
    int ok = ext && X509_add_ext(*cert, ext, -1) && X509_sign(*cert, *key, EVP_sha256()) > 0;
    X509_EXTENSION_free(ext);
    return ok;
}

/* {"public_cert": base64 of a PKCS#12 holding key and cert, empty password}. */
static ExternalResult pkcs12_answer(EVP_PKEY *key, X509 *cert)
{
    PKCS12 *p12 = PKCS12_create("", "ObroRia", key, cert, NULL, 0, 0, 0, 0, 0);
    unsigned char *der = NULL;
    int len = p12 ? i2d_PKCS12(p12, &der) : -1;
    char *b = len > 0 ? b64(der, (size_t)len) : NULL;
    ExternalResult r = b ? answerf(OK, "{\"public_cert\":\"%s\"}", b) : say(FAILED, "PKCS#12 export failed");
    OPENSSL_free(der);
    PKCS12_free(p12);
    free(b);
    return r;
}

EXPORT ExternalResult generate_rsa_keys(int size)
{
    READY();
    EVP_PKEY *key;
    X509 *cert;
    ExternalResult r;
    if (!make_certificate(size, &key, &cert)) {
        r = say(BAD_INPUT, "certificate generation failed (size 1024..16384)");
    } else {
        BIO *kb = BIO_new(BIO_s_mem()), *cb = BIO_new(BIO_s_mem());
        PEM_write_bio_PrivateKey(kb, key, NULL, NULL, 0, NULL, NULL);
        PEM_write_bio_X509(cb, cert);
        char *k = bio_text(kb), *c = bio_text(cb);
        r = k && c ? answerf(OK, "{\"private_key\":\"%s\",\"pem_certificate\":\"%s\"}", k, c) : say(FAILED, "PEM export failed");
        if (k)
            sodium_memzero(k, strlen(k));
        free(k), free(c);
        BIO_free(kb), BIO_free(cb);
    }
    EVP_PKEY_free(key);
    X509_free(cert);
    return r;
}

EXPORT ExternalResult convert_pem_pkcs12(const char *private_key, const char *public_cert)
{
    READY();
    BIO *kb = BIO_new_mem_buf(S(private_key), -1), *cb = BIO_new_mem_buf(S(public_cert), -1);
    EVP_PKEY *key = PEM_read_bio_PrivateKey(kb, NULL, NULL, NULL);
    X509 *cert = PEM_read_bio_X509(cb, NULL, NULL, NULL);
    ExternalResult r = key && cert && X509_check_private_key(cert, key) ? pkcs12_answer(key, cert)
                                                                        : say(BAD_INPUT, "invalid PEM key or certificate");
    EVP_PKEY_free(key);
    X509_free(cert);
    BIO_free(kb), BIO_free(cb);
    return r;
}

/* ---------- passwords ---------- */

static const char LOWER[] = "abcdefghijklmnopqrstuvwxyz", UPPER[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ",
                  DIGITS[] = "0123456789", SYMBOLS[] = "!#$%&()*+,-./:;<=>?@[]^_{|}~",
                  DEVICE_KEY[] = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ"; /* no 0/O, 1/I */

static const char *const WORDS[] = {
    "able", "acid", "acorn", "acre", "actor", "admiral", "adult", "agent", "air", "alarm", "album",
    "alley", "almond", "alpine", "amber", "anchor", "angle", "animal", "ankle", "answer", "anvil",
    "apple", "apricot", "april", "apron", "aqua", "arcade", "arch", "arena", "arm", "army", "arrow",
    "art", "ash", "atlas", "attic", "aunt", "autumn", "award", "axis", "baby", "bacon", "badge",
    "badger", "bag", "bagel", "baker", "ball", "ballad", "bamboo", "banana", "band", "banjo",
    "bank", "barn", "barrel", "basil", "basket", "bat", "bath", "beach", "beacon", "bean", "bear",
    "beard", "bed", "bee", "beef", "beetle", "bell", "belt", "bench", "berry", "bike", "bird",
    "birth", "biscuit", "bison", "black", "blade", "blanket", "blossom", "blue", "board", "boat",
    "body", "bone", "bonnet", "book", "boot", "bottle", "bowl", "box", "brain", "branch", "brave",
    "bread", "breeze", "brick", "bridge", "bright", "bronze", "brook", "broom", "brother", "brush",
    "bucket", "bud", "buffalo", "bulb", "bull", "bunny", "bus", "butter", "button", "cabbage",
    "cabin", "cable", "cactus", "cake", "calm", "camel", "camera", "camp", "canal", "candle",
    "candy", "canoe", "canvas", "cap", "captain", "car", "caramel", "carbon", "card", "cargo",
    "carpet", "carrot", "cart", "castle", "cat", "cave", "cavern", "cedar", "cello", "chain",
    "chair", "chalk", "chapel", "cheese", "cherry", "chess", "chest", "chicken", "child", "chin",
    "cider", "cinnamon", "circle", "citrus", "city", "clay", "clerk", "cliff", "clock", "cloud",
    "clover", "coal", "coast", "coat", "cobalt", "cobra", "cocoa", "coconut", "coffee", "coin",
    "comet", "compass", "copper", "coral", "corn", "cotton", "couch", "cousin", "cow", "crab",
    "crane", "cream", "creek", "cricket", "crow", "crown", "crystal", "cube", "cup", "curtain",
    "cushion", "cypress", "daisy", "dance", "dawn", "deer", "delta", "desert", "desk", "diamond",
    "dinner", "dish", "doctor", "dog", "doll", "dolphin", "donkey", "door", "dove", "dragon",
    "drawer", "dream", "dress", "drink", "drum", "duck", "dune", "dust", "eagle", "earth", "echo",
    "eel", "egg", "elbow", "elephant", "elm", "ember", "emerald", "empire", "engine", "era", "eye",
    "fabric", "face", "fairy", "falcon", "farm", "feather", "fence", "fern", "ferry", "festival",
    "field", "fig", "finger", "fire", "fish", "flag", "flame", "flask", "fleet", "flower", "flute",
    "foam", "fog", "forest", "fork", "fossil", "fountain", "fox", "frog", "frost", "fruit",
    "galaxy", "garden", "garlic", "gate", "gear", "gem", "ghost", "giant", "gift", "ginger",
    "giraffe", "glacier", "glass", "globe", "glove", "goat", "gold", "goose", "gorilla", "grape",
    "grass", "gravel", "green", "guitar", "gull", "habit", "hammer", "hand", "harbor", "harp",
    "hat", "hawk", "hazel", "heart", "helmet", "hero", "hill", "hippo", "honey", "hook", "horn",
    "horse", "hotel", "house", "ice", "icon", "igloo", "ink", "insect", "iron", "island", "ivory",
    "ivy", "jacket", "jade", "jaguar", "jam", "jar", "jazz", "jeans", "jelly", "jewel", "judge",
    "juice", "jungle", "kayak", "kettle", "key", "king", "kitchen", "kite", "kitten", "knee",
    "knife", "koala", "label", "ladder", "lake", "lamb", "lamp", "lantern", "laptop", "lava",
    "lawn", "leaf", "lemon", "lens", "leopard", "letter", "lid", "lily", "lime", "lion", "lizard",
    "llama", "lobster", "lock", "log", "lotus", "lunch", "magnet", "mango", "maple", "marble",
    "market", "mask", "meadow", "melon", "mercury", "metal", "meteor", "milk", "mill", "mint",
    "mirror", "mist", "mole", "monkey", "moon", "moose", "moss", "moth", "motor", "mountain",
    "mouse", "mud", "mule", "museum", "music", "nail", "napkin", "needle", "nest", "net", "nickel",
    "night", "noodle", "north", "nose", "notebook", "nut", "oak", "oar", "oasis", "ocean", "olive",
    "onion", "orange", "orbit", "orchid", "otter", "oven", "owl", "ox", "oyster", "paddle", "page",
    "paint", "palace", "palm", "panda", "paper", "parrot", "party", "pasta", "path", "peach",
    "peanut", "pear", "pearl", "pebble", "pen", "pencil", "pepper", "piano", "pickle", "pie", "pig",
    "pillow", "pilot", "pine", "pipe", "pirate", "planet", "plum", "pocket", "poem", "pond", "pony",
    "poppy", "potato", "pottery", "puppy", "puzzle", "quail", "queen", "quill", "quilt", "quiz",
    "rabbit", "radio", "raft", "rain", "rainbow", "raven", "razor", "reef", "ribbon", "rice",
    "river", "road", "robin", "robot", "rock", "rocket", "roof", "rose", "ruby", "rug", "ruler",
    "saddle", "sail", "salad", "salmon", "salt", "sand", "sandal", "satin", "scarf", "school",
    "scout", "sea", "seal", "seed", "shadow", "shark", "sheep", "shell", "ship", "shirt", "shoe",
    "shore", "silk", "silver", "singer", "sister", "sketch", "skirt", "sky", "sled", "slipper",
    "snail", "snake", "snow", "soap", "sock", "sofa", "soup", "spark", "spider", "spoon", "spring",
    "square", "squid", "stable", "star", "steam", "stone", "storm", "stove", "straw", "stream",
    "street", "sugar", "summer", "sun", "swan", "sweater", "table", "tablet", "tail", "tank", "tea",
    "teacher", "temple", "tent", "thunder", "tiger", "timber", "toast", "tomato", "tooth", "torch",
    "tower", "town", "toy", "tractor", "trail", "train", "tree", "truck", "trumpet", "tulip",
    "tunnel", "turkey", "turtle", "umbrella", "uncle", "unicorn", "universe", "valley", "vase",
    "velvet", "violin", "volcano", "wagon", "walnut", "wand", "water", "wave", "wax", "whale",
    "wheat", "wheel", "whistle", "willow", "wind", "window", "wing", "winter", "wizard", "wolf",
    "wood", "wool", "yacht", "yak", "yard", "yarn", "yogurt", "zebra", "zero", "zinc", "zipper",
    "zone",
};
#define NWORDS (sizeof WORDS / sizeof *WORDS)

/* 0..100 from the entropy in bits; 128 bits or more is 100. */
static int strength(double bits)
{
    int s = (int)(bits * 100.0 / 128.0);
    return s < 0 ? 0 : s > 100 ? 100 : s;
}

static ExternalResult password_answer(char *password, double bits)
{
    char *p = jesc(password, strlen(password));
    sodium_memzero(password, strlen(password));
    ExternalResult r = p ? answerf(OK, "{\"password\":\"%s\",\"strength\":%d}", p, strength(bits)) : say(FAILED, "out of memory");
    if (p)
        sodium_memzero(p, strlen(p));
    free(p);
    return r;
}

EXPORT ExternalResult generate_password(int length, int digits, int capitals, int symbols)
{
    READY();
    if (length < 1 || length > 1024 || digits < 0 || capitals < 0 || symbols < 0 || digits + capitals + symbols > length)
        return say(BAD_INPUT, "invalid password length or character counts");
    int lower = length - digits - capitals - symbols;
    char *pw = malloc((size_t)length + 1);
    if (!pw)
        return say(FAILED, "out of memory");
    int i = 0;
    for (int n = 0; n < digits; n++) pw[i++] = DIGITS[randombytes_uniform(10)];
    for (int n = 0; n < capitals; n++) pw[i++] = UPPER[randombytes_uniform(26)];
    for (int n = 0; n < symbols; n++) pw[i++] = SYMBOLS[randombytes_uniform(sizeof SYMBOLS - 1)];
    for (int n = 0; n < lower; n++) pw[i++] = LOWER[randombytes_uniform(26)];
    pw[length] = '\0';
    for (i = length - 1; i > 0; i--) { /* Fisher-Yates */
        int j = (int)randombytes_uniform((uint32_t)i + 1);
        char c = pw[i];
        pw[i] = pw[j];
        pw[j] = c;
    }
    /* log2 of the number of passwords this call can produce */
    double bits = (lgamma(length + 1.0) - lgamma(digits + 1.0) - lgamma(capitals + 1.0) - lgamma(symbols + 1.0) -
                   lgamma(lower + 1.0)) / log(2.0) +
                  digits * log2(10.0) + (capitals + lower) * log2(26.0) + symbols * log2(sizeof SYMBOLS - 1.0);
    ExternalResult r = password_answer(pw, bits);
    free(pw);
    return r;
}

EXPORT ExternalResult generate_passphrase(int number_of_words, const char *separator)
{
    READY();
    if (number_of_words < 1 || number_of_words > 100)
        return say(BAD_INPUT, "invalid number of words");
    size_t seplen = strlen(S(separator)), size = 1;
    for (int n = 0; n < number_of_words; n++)
        size += 16 + seplen;
    char *pw = malloc(size);
    if (!pw)
        return say(FAILED, "out of memory");
    pw[0] = '\0';
    for (int n = 0; n < number_of_words; n++) {
        if (n)
            strcat(pw, S(separator));
        strcat(pw, WORDS[randombytes_uniform(NWORDS)]);
    }
    ExternalResult r = password_answer(pw, number_of_words * log2((double)NWORDS));
    free(pw);
    return r;
}

EXPORT ExternalResult generate_secondary_password(void)
{
    READY();
    char key[26];
    for (int i = 0; i < 25; i++)
        key[i] = DEVICE_KEY[randombytes_uniform(sizeof DEVICE_KEY - 1)];
    key[25] = '\0';
    return answer(OK, strdup(key));
}

EXPORT ExternalResult verify_secondary_password(const char *password)
{
    READY();
    const char *p = S(password);
    int ok = strlen(p) == 25 && strspn(p, DEVICE_KEY) == 25;
    return ok ? say(OK, "valid new device key") : say(BAD_INPUT, "invalid new device key");
}

EXPORT ExternalResult get_password_strength(const char *password)
{
    READY();
    struct timespec t0, t1;
    clock_gettime(CLOCK_MONOTONIC, &t0);
    const unsigned char *p = (const unsigned char *)S(password);
    int lower = 0, upper = 0, digit = 0, symbol = 0, other = 0;
    size_t chars = 0;
    for (; *p; p++) {
        if ((*p & 0xC0) != 0x80)
            chars++;
        if (islower(*p)) lower = 26;
        else if (isupper(*p)) upper = 26;
        else if (isdigit(*p)) digit = 10;
        else if (*p < 0x80) symbol = 33;
        else other = 100;
    }
    int pool = lower + upper + digit + symbol + other;
    double bits = chars && pool ? chars * log2((double)pool) : 0;
    double log10g = bits * log10(2.0);
    unsigned long long guesses = bits >= 64 ? ULLONG_MAX : (unsigned long long)pow(2.0, bits);
    int score = log10g < 3 ? 0 : log10g < 6 ? 1 : log10g < 8 ? 2 : log10g < 10 ? 3 : 4;
    clock_gettime(CLOCK_MONOTONIC, &t1);
    unsigned long long ms = (unsigned long long)((t1.tv_sec - t0.tv_sec) * 1000 + (t1.tv_nsec - t0.tv_nsec) / 1000000);
    return answerf(OK, "{\"calc_time\":%llu,\"guesses\":%llu,\"guesses_log10\":%d,\"score\":%d,\"strength_indicator\":%d}",
                   ms, guesses, (int)log10g, score, strength(bits));
}

/* ---------- one-time passwords (RFC 6238 TOTP) ---------- */

static const char BASE32[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

/* Decodes RFC 4648 base32 (any case; spaces, '-' and '=' skipped); returns the length or -1. */
static int base32(const char *s, unsigned char *out, size_t max)
{
    unsigned int buffer = 0, bits = 0;
    size_t len = 0;
    for (; *s; s++) {
        if (*s == ' ' || *s == '-' || *s == '=')
            continue;
        const char *c = strchr(BASE32, toupper((unsigned char)*s));
        if (!c)
            return -1;
        buffer = (buffer << 5) | (unsigned int)(c - BASE32);
        bits += 5;
        if (bits >= 8) {
            if (len == max)
                return -1;
            out[len++] = (unsigned char)(buffer >> (bits - 8));
            bits -= 8;
        }
    }
    return len ? (int)len : -1;
}

static ExternalResult totp(const char *secret, const EVP_MD *md, int digits, int period)
{
    unsigned char key[512], msg[8], mac[EVP_MAX_MD_SIZE];
    unsigned int maclen = 0;
    int keylen = base32(S(secret), key, sizeof key);
    if (keylen < 0)
        return say(BAD_INPUT, "invalid base32 secret");
    if (digits < 1 || digits > 9 || period < 1)
        return say(BAD_INPUT, "invalid digits or period");
    uint64_t counter = (uint64_t)time(NULL) / (uint64_t)period;
    for (int i = 7; i >= 0; i--, counter >>= 8)
        msg[i] = (unsigned char)counter;
    HMAC(md, key, keylen, msg, 8, mac, &maclen);
    sodium_memzero(key, sizeof key);
    int off = mac[maclen - 1] & 0x0F;
    uint32_t bin = (uint32_t)(mac[off] & 0x7F) << 24 | (uint32_t)mac[off + 1] << 16 | (uint32_t)mac[off + 2] << 8 | mac[off + 3];
    uint32_t mod = 1;
    for (int i = 0; i < digits; i++)
        mod *= 10;
    return answerf(OK, "{\"password\":\"%0*u\"}", digits, bin % mod);
}

EXPORT ExternalResult generate_otp_from_secret(const char *secret)
{
    READY();
    return totp(secret, EVP_sha1(), 6, 30);
}

/* otpauth://totp/LABEL?secret=BASE32[&period=30][&digits=6][&algorithm=SHA1|SHA256|SHA512] */
EXPORT ExternalResult generate_otp(const char *url)
{
    READY();
    const char *u = S(url), *query = strchr(u, '?');
    if (strncasecmp(u, "otpauth://totp/", 15) != 0 || !query)
        return say(BAD_INPUT, "not an otpauth://totp URL");
    char *secret = NULL;
    const EVP_MD *md = EVP_sha1();
    int digits = 6, period = 30, bad = 0;
    for (const char *p = query + 1; *p && !bad;) {
        size_t len = strcspn(p, "&");
        char *pair = strndup(p, len), *value = pair ? strchr(pair, '=') : NULL;
        p += len + (p[len] == '&');
        if (!value) {
            free(pair);
            continue;
        }
        *value++ = '\0';
        char *o = value; /* percent-decode in place */
        for (char *i = value; *i; i++) {
            unsigned int c;
            if (*i == '%' && sscanf(i + 1, "%2x", &c) == 1 && isxdigit((unsigned char)i[1]) && isxdigit((unsigned char)i[2])) {
                *o++ = (char)c;
                i += 2;
            } else {
                *o++ = *i == '+' ? ' ' : *i;
            }
        }
        *o = '\0';
        if (!strcasecmp(pair, "secret")) {
            free(secret);
            secret = strdup(value);
        } else if (!strcasecmp(pair, "digits")) {
            digits = atoi(value);
        } else if (!strcasecmp(pair, "period")) {
            period = atoi(value);
        } else if (!strcasecmp(pair, "algorithm")) {
            md = !strcasecmp(value, "SHA1") ? EVP_sha1() : !strcasecmp(value, "SHA256") ? EVP_sha256()
               : !strcasecmp(value, "SHA512") ? EVP_sha512() : NULL;
            bad = !md;
        }
        free(pair);
    }
    ExternalResult r = bad ? say(BAD_INPUT, "unsupported algorithm") : !secret ? say(BAD_INPUT, "no secret in URL")
                                                                     : totp(secret, md, digits, period);
    free(secret);
    return r;
}

/* ---------- e-mail ---------- */

EXPORT ExternalResult validate_email(const char *email)
{
    READY();
    const char *e = S(email), *at = strchr(e, '@');
    const char *domain = at ? at + 1 : "";
    size_t dlen = strlen(domain);
    int ok = at && at > e && !strchr(domain, '@') && strchr(domain, '.') && domain[0] != '.' && domain[dlen - 1] != '.' &&
             !strpbrk(e, " \t\r\n\v\f");
    return ok ? say(OK, "valid e-mail address") : say(BAD_INPUT, "invalid e-mail address");
}

/* ---------- transport-layer encryption (AES-256-GCM, key = SHA-256(K | label)) ---------- */

EXPORT ExternalResult initialise_transport_nonces(const char *json)
{
    READY();
    long long header = 0, body = 0;
    if (json && *json && (!jnum(jget(json, "header"), &header) || !jnum(jget(json, "body"), &body) || header < 0 || body < 0))
        return say(BAD_INPUT, "invalid transport nonces");
    pthread_mutex_lock(&lock);
    nonces.header = (unsigned long long)header;
    nonces.body = (unsigned long long)body;
    pthread_mutex_unlock(&lock);
    return say(OK, "transport nonces initialised");
}

/* The AES key for transport_key (hex K) and label; NULL when fine, else the reason. */
static const char *transport_key(const char *key_hex, const char *label, unsigned char key[32])
{
    unsigned char k[64];
    size_t len = 0;
    if (strcmp(S(label), "header") && strcmp(S(label), "body"))
        return "label must be header or body";
    if (!unhex(key_hex, k, sizeof k, &len))
        return "invalid transport key";
    crypto_hash_sha256_state st;
    crypto_hash_sha256_init(&st);
    crypto_hash_sha256_update(&st, k, len);
    crypto_hash_sha256_update(&st, (const unsigned char *)label, strlen(label));
    crypto_hash_sha256_final(&st, key);
    sodium_memzero(k, sizeof k);
    return NULL;
}

/* AES-256-GCM; in_len bytes of in to out (+16 tag bytes on encryption); 1 when it worked. */
static int gcm(int encrypt, const unsigned char key[32], const unsigned char nonce[12], const unsigned char *in,
               int in_len, unsigned char *out, unsigned char tag[16])
{
    EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
    int len = 0, ok = ctx && EVP_CipherInit_ex(ctx, EVP_aes_256_gcm(), NULL, key, nonce, encrypt) &&
                      (encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, 16, tag)) &&
                      EVP_CipherUpdate(ctx, out, &len, in, in_len) && EVP_CipherFinal_ex(ctx, out + len, &len) &&
                      (!encrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, 16, tag));
    EVP_CIPHER_CTX_free(ctx);
    return ok;
}

EXPORT ExternalResult encrypt_transport_message(const char *transport_key_hex, const char *message, const char *label)
{
    READY();
    unsigned char key[32], nonce[12];
    const char *why = transport_key(transport_key_hex, label, key);
    if (why)
        return say(BAD_INPUT, why);
    size_t len = strlen(S(message));
    unsigned char *out = malloc(len + 16);
    randombytes_buf(nonce, 12);
    int ok = out && len < INT32_MAX && gcm(1, key, nonce, (const unsigned char *)S(message), (int)len, out, out + len);
    sodium_memzero(key, 32);
    char *c = ok ? b64(out, len + 16) : NULL, *n = b64(nonce, 12);
    ExternalResult r = c && n ? answerf(OK, "{\"ciphertext\":\"%s\",\"nonce\":\"%s\"}", c, n) : say(FAILED, "encryption failed");
    if (ok) {
        pthread_mutex_lock(&lock);
        if (!strcmp(label, "header")) nonces.header++;
        else nonces.body++;
        pthread_mutex_unlock(&lock);
    }
    free(out), free(c), free(n);
    return r;
}

EXPORT ExternalResult decrypt_transport_message(const char *transport_key_hex, const char *message, const char *label)
{
    READY();
    unsigned char key[32], nonce[12];
    const char *why = transport_key(transport_key_hex, label, key);
    if (why)
        return say(BAD_INPUT, why);
    char *cs = jstr(jget(S(message), "ciphertext")), *ns = jstr(jget(S(message), "nonce"));
    size_t len = 0, nlen = 0;
    unsigned char *in = unb64(cs, &len), *n = unb64(ns, &nlen);
    free(cs), free(ns);
    ExternalResult r;
    if (!in || !n || nlen != 12 || len < 16 || len > INT32_MAX) {
        r = say(BAD_INPUT, "malformed transport message");
    } else {
        memcpy(nonce, n, 12);
        unsigned char *plain = malloc(len - 16 + 1);
        if (!plain || !gcm(0, key, nonce, in, (int)(len - 16), plain, in + len - 16)) {
            r = say(DENIED, "invalid transport nonce or tag");
        } else {
            char *text = jesc((const char *)plain, len - 16);
            r = text ? answerf(OK, "{\"message\":\"%s\"}", text) : say(FAILED, "out of memory");
            free(text);
        }
        free(plain);
    }
    sodium_memzero(key, 32);
    free(in), free(n);
    return r;
}
