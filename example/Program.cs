/*
 * Prints each argument with its first-appearance number; repeats reuse the stored number.
 */
using System;
using System.Collections.Concurrent;

var dictionary = new ConcurrentDictionary<string, int>();
int calls = 0;
foreach (string word in args)
    Console.WriteLine($"{word} = {dictionary.GetOrAdd(word, _ => ++calls)}");
