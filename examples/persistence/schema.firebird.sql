-- Tables of the persistence example for Firebird: keys come from one generator per table (<table>_GENERATOR).
CREATE TABLE customer (id INTEGER NOT NULL PRIMARY KEY, name VARCHAR(100) NOT NULL, version INTEGER DEFAULT 0 NOT NULL);
CREATE TABLE orders (id INTEGER NOT NULL PRIMARY KEY, customer_id INTEGER NOT NULL, article VARCHAR(100), amount NUMERIC(10,2) DEFAULT 0 NOT NULL);
CREATE TABLE customer_favorite (customer_id INTEGER NOT NULL, order_id INTEGER NOT NULL, PRIMARY KEY (customer_id, order_id));
CREATE GENERATOR customer_GENERATOR;
CREATE GENERATOR orders_GENERATOR;
