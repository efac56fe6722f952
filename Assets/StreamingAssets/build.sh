#!/bin/bash
# Rebuilds the shipped SQLite files from their .sql sources (needs sqlite3 and python3); belbetraDB.db3 ships only inside belbetraDB.zip.
set -e
cd "$(dirname "$0")"
for n in belbetraDB LinesBelbetra Shop_config push_config; do rm -f $n.db3; sqlite3 $n.db3 < $n.sql; done
rm -f belbetraDB.zip && python3 -m zipfile -c belbetraDB.zip belbetraDB.db3 && rm belbetraDB.db3
