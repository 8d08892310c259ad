/*
 * Wraps an API call's result with its endpoint, error, HTTP status code and cancel flag. IsSuccess
 * is true only with no error and no cancellation.
 */
using System;

namespace CalmeRel.Models.API;

public class ApiResponse<T>
{
    public ApiResponse() { }

    public ApiResponse(T data, Exception error = null)
    {
        Result = data;
        Error = error;
    }

    public string Endpoint { get; set; }

    public T Result { get; set; }

    public Exception Error { get; set; }

    public int? StatusCode { get; set; }

    public bool IsCanceled { get; set; }

    public bool IsSuccess => Error == null && !IsCanceled;
}
