/*
 * Asynchronous storage of streams keyed by a string identifier. Every call returns an AsyncResult,
 * and the exists check yields a nullable bool. Listing can filter by prefix and postfix and is
 * case-insensitive by default.
 */
using System;
using System.IO;
using ZaldeLix.Async;

namespace ZaldeLix.Persistence
{
    public interface INamedStreamPersistence
    {
        AsyncResult<Stream> TryGetWriteStreamAsync(string identifier, bool overwrite = false);
        AsyncResult<Stream> TryGetReadStreamAsync(string identifier, bool createMissing = false);
        AsyncResult<bool?> TryGetExistsAsync(string identifier);
        AsyncResult<bool> TryDeleteAsync(string identifier);
        AsyncResult<string[]> TryGetIdentifiersAsync(string prefix = null, string postfix = null, StringComparison comparison = StringComparison.OrdinalIgnoreCase);
    }
}
